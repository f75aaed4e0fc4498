/*
 * Checks the mod's rest site art for the Necrobinder. On _Ready the original Necro and NecroFire
 * nodes are hidden, and an art root is added under ControlRoot: a transparent SubViewport renders
 * three textured layers, an AnimationPlayer sways the overlay, and a display TextureRect shows the
 * viewport's texture through a soften shader. A second _Ready must show the art again without
 * adding a second root. HideFlameGlow is checked in and out of a tree, each shader parameter the
 * code sets must be a uniform of its shader, and another character's rest site stays as built.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Godot;
using MegaCrit.Sts2.Core.Entities.Players;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Characters;
using MegaCrit.Sts2.Core.Nodes.RestSite;
using Xunit;

namespace BoobaNecrobinderMod.Tests;

[Collection(nameof(ModCollection))]
public class RestSiteTests
{
    /// <summary>
    /// Path from the rest site to the viewport's root control, which holds the three layers and the
    /// overlay animator.
    /// </summary>
    private const string ViewRoot = "ControlRoot/BoobaArtRoot/BoobaViewport/BoobaViewRoot/";

    [Fact]
    public void NecrobinderRestSiteHidesTheOriginalAndInjectsTheArtOnce()
    {
        NRestSiteCharacter restSite = InTree(new Necrobinder());

        Assert.False(restSite.GetNodeOrNull<CanvasItem>("Necro")!.Visible);
        Assert.False(restSite.GetNodeOrNull<CanvasItem>("%NecroFire")!.Visible);
        var controlRoot = restSite.GetNodeOrNull<Control>("ControlRoot")!;
        // The art root is taken as ControlRoot's first child, because the stub constructor leaves
        // ControlRoot empty and the test expects one child after _Ready.
        var artRoot = (Control)controlRoot.GetChild(0);
        var viewport = artRoot.GetNodeOrNull<SubViewport>("BoobaViewport")!;
        Assert.Equal((new Vector2I(723, 898), true), (viewport.Size, viewport.TransparentBg));
        Assert.Equal(new Vector2(0.312f, 0.312f), viewport.GetNodeOrNull<Control>("BoobaViewRoot")!.Scale);
        Assert.Equal(
            ["01", "02", "03"],
            new[] { "BoobaBaseLayer", "BoobaOverlayLayer", "BoobaGlowLayer" }
                .Select(layer => restSite.GetNodeOrNull<TextureRect>(ViewRoot + layer)!.Texture!.ResourcePath[^6..^4]));
        Assert.EndsWith("restsite_glow_mask.gdshader", Material(restSite, ViewRoot + "BoobaGlowLayer").Shader!.ResourcePath);
        var animator = restSite.GetNodeOrNull<AnimationPlayer>(ViewRoot + "BoobaOverlayAnimator")!;
        // The autoplay animation is looked up in the default library, whose name is the empty
        // string.
        Animation sway = animator.GetAnimationLibrary(string.Empty).GetAnimation(animator.Autoplay);
        Assert.Equal(("overlay_sway", 4.8f, Animation.LoopModeEnum.Linear), (animator.Autoplay, sway.Length, sway.LoopMode));
        Assert.Equal(
            ["BoobaOverlayLayer:position", "BoobaOverlayLayer:rotation", "BoobaOverlayLayer:scale"],
            Enumerable.Range(0, sway.GetTrackCount()).Select(sway.TrackGetPath));
        var display = artRoot.GetNodeOrNull<TextureRect>("BoobaDisplay")!;
        // The display must show the viewport's own texture, so it draws what the SubViewport
        // renders.
        Assert.Same(viewport.GetTexture(), display.Texture);
        Assert.EndsWith("restsite_soften.gdshader", ((ShaderMaterial)display.Material!).Shader!.ResourcePath);

        // Hiding the art root and running _Ready again checks that a second pass shows it again
        // and reuses it, leaving ControlRoot with one child.
        artRoot.Visible = false;
        restSite._Ready();

        Assert.True(artRoot.Visible);
        Assert.Equal(1, controlRoot.GetChildCount());
    }

    [Fact]
    public void AnotherCharactersRestSiteIsUntouched()
    {
        NRestSiteCharacter restSite = InTree(new Ironclad());

        Assert.True(restSite.GetNodeOrNull<CanvasItem>("Necro")!.Visible);
        Assert.Equal(0, restSite.GetNodeOrNull<Control>("ControlRoot")!.GetChildCount());
    }

    [Fact]
    public void FlameOffStopsThePulseThenTintsAndDimsOverAQuarterSecond()
    {
        var tree = new SceneTree();
        // One tree is kept so that Process can advance its time and show the flame-off change
        // midway and after it ends.
        NRestSiteCharacter restSite = InTree(new Necrobinder(), tree);
        ShaderMaterial glow = Material(restSite, ViewRoot + "BoobaGlowLayer");

        restSite.HideFlameGlow();
        // At 0.2 s the pulse must already be 0 while layer_brightness is still 1; after 0.3 s in
        // all, past the quarter second, the base tint and the brightness must both be 0.7.
        tree.Process(0.2);

        Assert.Equal(0f, glow.GetShaderParameter("pulse_amount").As<float>());
        Assert.Equal(1f, glow.GetShaderParameter("layer_brightness").As<float>());
        tree.Process(0.1);
        Assert.Equal(new Color(0.7f, 0.7f, 0.7f, 1f), restSite.GetNodeOrNull<TextureRect>(ViewRoot + "BoobaBaseLayer")!.Modulate);
        Assert.Equal(0.7f, glow.GetShaderParameter("layer_brightness").As<float>());
    }

    [Fact]
    public void FlameOffOutsideTheTreeSetsBothAtOnce()
    {
        // The rest site is never added to a tree, so _Ready is called by hand, and HideFlameGlow
        // must then set the tint and brightness at once.
        var restSite = new NRestSiteCharacter(new Player(new Necrobinder()));
        restSite._Ready();

        restSite.HideFlameGlow();

        Assert.Equal(new Color(0.7f, 0.7f, 0.7f, 1f), restSite.GetNodeOrNull<TextureRect>(ViewRoot + "BoobaBaseLayer")!.Modulate);
        Assert.Equal(0.7f, Material(restSite, ViewRoot + "BoobaGlowLayer").GetShaderParameter("layer_brightness").As<float>());
    }

    [Theory]
    [InlineData("BoobaViewport/BoobaViewRoot/BoobaGlowLayer", "glow_color", "glow_intensity", "base_strength", "pulse_amount", "layer_brightness")]
    [InlineData("BoobaDisplay", "soften_amount", "sharpen_amount", "sample_radius", "brightness")]
    public void EachParameterTheCodeSetsIsAUniformOfItsShader(string layer, params string[] parameters)
    {
        ShaderMaterial material = Material(InTree(new Necrobinder()), "ControlRoot/BoobaArtRoot/" + layer);

        // Each parameter must have a value set and be declared as a uniform in the shader's code;
        // \b stops a name such as pulse_amount from matching a longer uniform such as
        // pulse_amount_max.
        Assert.All(parameters, name =>
        {
            Assert.NotEqual(Variant.Type.Nil, material.GetShaderParameter(name).VariantType);
            Assert.Matches(new Regex($@"uniform \w+ {name}\b"), material.Shader!.Code);
        });
    }

    private static NRestSiteCharacter InTree(CharacterModel character, SceneTree? tree = null)
    {
        var restSite = new NRestSiteCharacter(new Player(character));
        (tree ?? new SceneTree()).Root.AddChild(restSite);
        return restSite;
    }

    private static ShaderMaterial Material(Node root, string path) => (ShaderMaterial)root.GetNodeOrNull<TextureRect>(path)!.Material!;
}
