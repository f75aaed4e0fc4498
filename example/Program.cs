// The host's part: loads the mod from this program's output folder the way the game does, then plays each job once.
using System;
using System.Reflection;
using Godot;
using HarmonyLib;
using MegaCrit.Sts2.Core.Animation;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Modding;
using MegaCrit.Sts2.Core.Models.Characters;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Screens.Shops;

ModManifest manifest = ModManager.LoadMod(AppContext.BaseDirectory);
Console.WriteLine($"Loaded mod {manifest.Id}");
foreach (MethodBase method in Harmony.GetAllPatchedMethods())
{
    Console.WriteLine($"  patched by {string.Join(", ", Harmony.GetPatchInfo(method).Owners)}: {method.DeclaringType!.Name}.{method.Name}");
}

// Stands in for the booba art: its skeleton data, put at the necrobinder skeleton's path.
var booba = new SpineSkeletonDataResource();
booba.AnimationNames.AddRange(["idle_loop", "relaxed_loop", "die", "die_idle"]);
booba.SlotNames.AddRange(["body", "chest"]);
booba.SkinEntries.AddRange([(0, "booba_body"), (7, "no_such_slot"), (1, "booba_chest"), (0, null)]);
booba.TakeOverPath("res://animations/characters/necrobinder/necrobinder_skel_data.tres");

Console.WriteLine("Combat visuals of the Necrobinder:");
var necrobinder = new Necrobinder();
SpineSprite visuals = necrobinder.CreateVisuals().GetNodeOrNull<SpineSprite>("%Visuals")!;
Console.WriteLine($"  scale {visuals.Scale}, position {visuals.Position}, skeleton {visuals.SkeletonDataRes?.ResourcePath}");
Console.WriteLine($"  HeadBoneNode left: {visuals.GetNodeOrNull<Node>("HeadBoneNode") != null}");
Godot.Collections.Array slots = visuals.GetSkeleton()!.GetSlots();
for (int i = 0; i < slots.Count; i++)
{
    Console.WriteLine($"  slot {i}: {slots[i].As<SpineSlot>().GetAttachment() ?? "none"}");
}

Console.WriteLine("Death of the Necrobinder:");
CreatureAnimator animator = necrobinder.GenerateAnimator(new MegaSprite(visuals));
PrintSpine("animator made", visuals);
animator.SetTrigger("Dead");
PrintSpine("Dead", visuals);
animator.OnAnimationCompleted();
PrintSpine("die completed", visuals);

Console.WriteLine("Combat background:");
var tree = new SceneTree();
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

void PrintBackground()
{
    Console.WriteLine($"  window {tree.Root.Size}: BgContainer scale {room.GetNodeOrNull<Control>("%BgContainer")!.Scale}, background scale {room.Background!.Scale}");
}

static void PrintSpine(string step, SpineSprite sprite)
{
    SpineAnimationState state = sprite.GetAnimationState()!;
    Console.WriteLine($"  after {step}: {state.CurrentAnimation}, looping {state.Loop}");
}
