// The host's part: loads the mod from this program's output folder the way the game does, then plays each job once.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Godot;
using HarmonyLib;
using MegaCrit.Sts2.Core.Animation;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Modding;
using MegaCrit.Sts2.Core.Models.Characters;
using MegaCrit.Sts2.Core.Nodes.RestSite;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Screens.Shops;

// Each scene is built on the stubbed engine and its state printed, one after another. A hand-made
// skeleton data resource is registered at the necrobinder path before any visuals exist. The
// Necrobinder's visuals then feed its animator, and one scene tree receives the combat room, the
// merchant and the rest site in turn. PrintBackground reads the shared tree and room at each
// window size.
ModManifest manifest = ModManager.LoadMod(AppContext.BaseDirectory);
Console.WriteLine($"Loaded mod {manifest.Id}");
foreach (MethodBase method in Harmony.GetAllPatchedMethods())
{
    // Owners lists the Harmony id of each patch on the method; GetAllPatchedMethods also covers
    // patches made by other Harmony instances.
    Console.WriteLine($"  patched by {string.Join(", ", Harmony.GetPatchInfo(method).Owners)}: {method.DeclaringType!.Name}.{method.Name}");
}

// Stands in for the booba art: its skeleton data, put at the necrobinder skeleton's path.
var booba = new SpineSkeletonDataResource();
booba.AnimationNames.AddRange(["idle_loop", "relaxed_loop", "die", "die_idle"]);
booba.SlotNames.AddRange(["body", "chest"]);
// Each entry pairs a slot index with an attachment name: with two slots, index 7 points past the
// end, and the last entry gives slot 0 no attachment after booba_body.
booba.SkinEntries.AddRange([(0, "booba_body"), (7, "no_such_slot"), (1, "booba_chest"), (0, null)]);
booba.TakeOverPath("res://animations/characters/necrobinder/necrobinder_skel_data.tres");

Console.WriteLine("Combat visuals of the Necrobinder:");
var necrobinder = new Necrobinder();
// %Visuals is searched among all descendants; the ! lets a missing node fail at its first use
// below.
SpineSprite visuals = necrobinder.CreateVisuals().GetNodeOrNull<SpineSprite>("%Visuals")!;
Console.WriteLine($"  scale {visuals.Scale}, position {visuals.Position}, skeleton {visuals.SkeletonDataRes?.ResourcePath}");
Console.WriteLine($"  HeadBoneNode left: {visuals.GetNodeOrNull<Node>("HeadBoneNode") != null}");
Godot.Collections.Array slots = visuals.GetSkeleton()!.GetSlots();
for (int i = 0; i < slots.Count; i++)
{
    // The skeleton has one slot per name in SlotNames; an empty slot prints none.
    Console.WriteLine($"  slot {i}: {slots[i].As<SpineSlot>().GetAttachment() ?? "none"}");
}

Console.WriteLine("Death of the Necrobinder:");
CreatureAnimator animator = necrobinder.GenerateAnimator(new MegaSprite(visuals));
PrintSpine("animator made", visuals);
animator.SetTrigger("Dead");
PrintSpine("Dead", visuals);
// The stub animation state never plays, so the end of the die animation is reported to the
// animator by hand.
animator.OnAnimationCompleted();
PrintSpine("die completed", visuals);

Console.WriteLine("Combat background:");
var tree = new SceneTree();
// Root is already in the tree, so the room's _Ready runs at AddChild; the three widths give aspect
// ratios of 16:9, 64:27 and 32:9.
tree.Root.Size = new Vector2I(1920, 1080);
var room = new NCombatRoom();
tree.Root.AddChild(room);
PrintBackground();
tree.Root.Size = new Vector2I(2560, 1080);
PrintBackground();
tree.Root.Size = new Vector2I(3840, 1080);
PrintBackground();

Console.WriteLine("Merchant:");
var merchant = new NMerchantCharacter(booba);
tree.Root.AddChild(merchant);
SpineSprite merchantSprite = merchant.GetNodeOrNull<SpineSprite>("SpineSprite")!;
Console.WriteLine($"  scale {merchantSprite.Scale}, position {merchantSprite.Position}, animation {merchantSprite.GetAnimationState()!.CurrentAnimation}");
Console.WriteLine($"  HeadBoneNode left: {merchantSprite.GetNodeOrNull<Node>("HeadBoneNode") != null}");

Console.WriteLine("Rest site of the Necrobinder:");
var restSite = new NRestSiteCharacter(new Player(necrobinder));
tree.Root.AddChild(restSite);
// Necro must be a direct child of the rest site; %NecroFire may sit at any depth.
Console.WriteLine($"  Necro visible {restSite.GetNodeOrNull<CanvasItem>("Necro")!.Visible}, NecroFire visible {restSite.GetNodeOrNull<CanvasItem>("%NecroFire")!.Visible}");
var artRoot = (Control)restSite.GetNodeOrNull<Control>("ControlRoot")!.GetChild(0);
var viewport = artRoot.GetNodeOrNull<SubViewport>("BoobaViewport")!;
Control viewRoot = viewport.GetNodeOrNull<Control>("BoobaViewRoot")!;
Console.WriteLine($"  ControlRoot/{artRoot.Name}/{viewport.Name} size {viewport.Size}, transparent {viewport.TransparentBg}/{viewRoot.Name} scale {viewRoot.Scale}:");
foreach (string layerName in new[] { "BoobaBaseLayer", "BoobaOverlayLayer", "BoobaGlowLayer" })
{
    TextureRect layer = viewRoot.GetNodeOrNull<TextureRect>(layerName)!;
    Console.WriteLine($"    {layerName}: {layer.Texture!.ResourcePath}{ShaderText(layer.Material)}");
}

var overlayAnimator = viewRoot.GetNodeOrNull<AnimationPlayer>("BoobaOverlayAnimator")!;
// The library under the empty name must hold the animation that Autoplay names.
Animation sway = overlayAnimator.GetAnimationLibrary(string.Empty).GetAnimation(overlayAnimator.Autoplay);
Console.WriteLine($"    BoobaOverlayAnimator: autoplay {overlayAnimator.Autoplay}, {sway.Length} s, {sway.LoopMode}, tracks {string.Join(", ", Enumerable.Range(0, sway.GetTrackCount()).Select(sway.TrackGetPath))}");
TextureRect display = artRoot.GetNodeOrNull<TextureRect>("BoobaDisplay")!;
// True only for the very object this viewport hands out, which the stub viewport returns unchanged
// on every call.
Console.WriteLine($"  ControlRoot/{artRoot.Name}/{display.Name}: the viewport's texture {display.Texture == viewport.GetTexture()}{ShaderText(display.Material)}");

Console.WriteLine("Flame off, then one frame of 0.3 s:");
restSite.HideFlameGlow();
// The frame applies each queued tween step whose duration fits in the time gathered so far: with
// steps of 0.2 s and 0.2 s, the first runs, 0.1 s carries over and the second waits.
tree.Process(0.3);
var glow = (ShaderMaterial)viewRoot.GetNodeOrNull<TextureRect>("BoobaGlowLayer")!.Material!;
Console.WriteLine($"  base modulate {viewRoot.GetNodeOrNull<TextureRect>("BoobaBaseLayer")!.Modulate}, layer_brightness {glow.GetShaderParameter("layer_brightness")}, pulse_amount {glow.GetShaderParameter("pulse_amount")}");

// The material's shader and the value of each uniform that its file declares.
static string ShaderText(Material? material)
{
    if (material is not ShaderMaterial { Shader: { } shader } shaderMaterial) return string.Empty;
    // Captures the word after uniform and its type, so uniform float pulse_amount = 0.5; yields
    // pulse_amount, in the order the code declares them.
    IEnumerable<string> uniforms = Regex.Matches(shader.Code, @"uniform \w+ (\w+)").Select(match => match.Groups[1].Value);
    return $", {shader.ResourcePath} with {string.Join(", ", uniforms.Select(name => $"{name} {shaderMaterial.GetShaderParameter(name)}"))}";
}

void PrintBackground()
{
    Console.WriteLine($"  window {tree.Root.Size}: BgContainer scale {room.GetNodeOrNull<Control>("%BgContainer")!.Scale}, background scale {room.Background!.Scale}");
}

static void PrintSpine(string step, SpineSprite sprite)
{
    SpineAnimationState state = sprite.GetAnimationState()!;
    Console.WriteLine($"  after {step}: {state.CurrentAnimation}, looping {state.Loop}");
}
