/*
 * Replaces the Necrobinder's rest site art with three stacked images rendered through an offscreen
 * viewport, and dims that art when the flame glow is hidden. The _Ready postfix hides the stock
 * nodes and builds a container under ControlRoot. That container holds a SubViewport whose scaled
 * view root stacks base, overlay and glow layers plus an animator that sways the overlay, and a
 * display rect that shows the viewport texture through a softening shader. The HideFlameGlow
 * postfix later finds the glow material and base layer by the same node names and nesting, so
 * those must stay in step with the build code.
 */
using HarmonyLib;
using MegaCrit.Sts2.Core.Models.Characters;
using MegaCrit.Sts2.Core.Nodes.RestSite;
using Godot;

[HarmonyPatch(typeof(NRestSiteCharacter), nameof(NRestSiteCharacter._Ready))]
public static class PatchNecrobinderRestSite
{
    /// <summary>
    /// These names are used both when building the layers and when GetGlowMaterial and GetBaseLayer
    /// look them up. Renaming one makes the flame-off patch find nothing and return without effect.
    /// </summary>
    private const string ArtRootName = "BoobaArtRoot";
    private const string BaseLayerName = "BoobaBaseLayer";
    private const string OverlayLayerName = "BoobaOverlayLayer";
    private const string GlowLayerName = "BoobaGlowLayer";
    private const string OverlayAnimatorName = "BoobaOverlayAnimator";
    private const string SofteningShaderPath = "res://shaders/rest_site/restsite_soften.gdshader";
    private const string GlowShaderPath = "res://shaders/rest_site/restsite_glow_mask.gdshader";
    private const string ViewportName = "BoobaViewport";
    private const string ViewRootName = "BoobaViewRoot";
    private const string DisplayName = "BoobaDisplay";
    /// <summary>
    /// When the flame is off, glow brightness eases from 1 down to this value.
    /// </summary>
    internal const float FlameOffGlowBrightness = .7f;
    private static readonly Vector2 ArtOffset = new(-320f, -526f);
    /// <summary>
    /// At this scale the 2317×2877 texture comes to about 723×898 (2317 × 0.312 ≈ 722.9, 2877 ×
    /// 0.312 ≈ 897.6). That is why the viewport and display use that size: the whole scaled art
    /// fits with no cropping.
    /// </summary>
    private static readonly Vector2 ArtScale = new(.312f, .312f);
    private static readonly Vector2 TextureSize = new(2317f, 2877f);
    private static readonly Vector2 FinalDisplaySize = new(723f, 898f);
    private static readonly Vector2I FinalViewportSize = new(723, 898);
    /// <summary>
    /// This is the mid gray with full alpha that the base layer's modulate moves to when the flame
    /// is off.
    /// </summary>
    internal static readonly Color FlameOffBaseTint = new(.7f, .7f, .7f, 1f);

    [HarmonyPostfix]
    public static void Postfix(NRestSiteCharacter __instance)
    {
        // Every other character keeps the stock rest site visuals.
        if (__instance.Player?.Character is not Necrobinder)
        {
            return;
        }

        // A failure while building is logged with its message and not rethrown, so it does not
        // escape the _Ready call.
        try
        {
            HideOriginalVisuals(__instance);
            InjectBoobaLayers(__instance);
        }
        catch (System.Exception ex)
        {
            GD.PrintErr($"[SELROVIK] Rest site patch failed: {ex.Message}");
        }
    }

    private static void HideOriginalVisuals(NRestSiteCharacter root)
    {
        // Names that resolve to no node are skipped.
        string[] originalNodeNames = ["Necro", "%NecroFire"];
        foreach (string name in originalNodeNames)
        {
            CanvasItem? node = root.GetNodeOrNull<CanvasItem>(name);
            if (node != null) node.Visible = false;
        }
    }

    private static void InjectBoobaLayers(NRestSiteCharacter root)
    {
        Control? controlRoot = root.GetNodeOrNull<Control>("ControlRoot");
        if (controlRoot == null) return;

        // An existing art root means this character was already set up, so it is only made visible
        // again. This keeps a repeated _Ready from stacking duplicate layers.
        Control? existingArtRoot = controlRoot.GetNodeOrNull<Control>(ArtRootName);
        if (existingArtRoot != null)
        {
            existingArtRoot.Visible = true;
            return;
        }

        // CacheMode.Reuse hands back an already loaded texture instead of reading the file again.
        Texture2D? baseTex = ResourceLoader.Load<Texture2D>("res://animations/rest_site/necrobinder/restsite_necrobinder_01.png", cacheMode: ResourceLoader.CacheMode.Reuse);
        Texture2D? overlayTex = ResourceLoader.Load<Texture2D>("res://animations/rest_site/necrobinder/restsite_necrobinder_02.png", cacheMode: ResourceLoader.CacheMode.Reuse);
        Texture2D? glowTex = ResourceLoader.Load<Texture2D>("res://animations/rest_site/necrobinder/restsite_necrobinder_03.png", cacheMode: ResourceLoader.CacheMode.Reuse);
        // All three textures are required; if any is missing, nothing is added.
        if (baseTex == null || overlayTex == null || glowTex == null)
        {
            GD.PrintErr("[SELROVIK] Rest site patch missing booba textures");
            return;
        }

        var artRoot = new Control
        {
            Name = ArtRootName,
            Position = ArtOffset,
            Size = FinalDisplaySize,
            MouseFilter = Control.MouseFilterEnum.Ignore
        };

        controlRoot.AddChild(artRoot);
        // Index 0 makes the art draw before, and so underneath, every other child of ControlRoot.
        controlRoot.MoveChild(artRoot, 0);

        // The viewport updates every frame so the swaying overlay and pulsing glow keep rendering.
        // A transparent background leaves everything outside the art see-through.
        var viewport = new SubViewport
        {
            Name = ViewportName,
            TransparentBg = true,
            Disable3D = true,
            HandleInputLocally = false,
            RenderTargetUpdateMode = SubViewport.UpdateMode.Always,
            Size = FinalViewportSize,
        };
        artRoot.AddChild(viewport);

        // ArtScale on this root shrinks the full-size layers to fit the viewport, while the layers
        // themselves stay at texture size.
        var viewRoot = new Control
        {
            Name = ViewRootName,
            Scale = ArtScale,
            MouseFilter = Control.MouseFilterEnum.Ignore
        };
        viewport.AddChild(viewRoot);

        TextureRect baseLayer = CreateLayer(BaseLayerName, baseTex);
        TextureRect overlayLayer = CreateLayer(OverlayLayerName, overlayTex);
        TextureRect glowLayer = CreateGlowLayer(glowTex);

        // Children added later draw over earlier ones, so the stack is glow on top of overlay on
        // top of base.
        viewRoot.AddChild(baseLayer);
        viewRoot.AddChild(overlayLayer);
        viewRoot.AddChild(glowLayer);
        // The animator is a sibling of the layers. By default an AnimationPlayer resolves track
        // paths from its parent, so a path like BoobaOverlayLayer:position reaches the overlay.
        viewRoot.AddChild(CreateOverlayAnimator(overlayLayer));
        // A SubViewport child is not drawn in the parent canvas, so this rect is what puts the
        // rendered art on screen.
        artRoot.AddChild(CreateDisplay(viewport));
    }

    /// <summary>
    /// IgnoreSize together with Scale stretch lets Size, not the texture's own size, set the drawn
    /// area. Size equals the texture size here, so each layer is drawn 1:1 inside the scaled view
    /// root.
    /// </summary>
    private static TextureRect CreateLayer(string name, Texture2D texture)
    {
        return new TextureRect
        {
            Name = name,
            Texture = texture,
            MouseFilter = Control.MouseFilterEnum.Ignore,
            ExpandMode = TextureRect.ExpandModeEnum.IgnoreSize,
            StretchMode = TextureRect.StretchModeEnum.Scale,
            Size = TextureSize
        };
    }

    private static TextureRect CreateDisplay(SubViewport viewport)
    {
        var display = new TextureRect
        {
            Name = DisplayName,
            Texture = viewport.GetTexture(),
            MouseFilter = Control.MouseFilterEnum.Ignore,
            ExpandMode = TextureRect.ExpandModeEnum.IgnoreSize,
            StretchMode = TextureRect.StretchModeEnum.Scale,
            Size = FinalDisplaySize
        };

        Shader? shader = ResourceLoader.Load<Shader>(SofteningShaderPath, cacheMode: ResourceLoader.CacheMode.Reuse);
        // If the softening shader fails to load, the display still shows the viewport, just
        // unsoftened.
        if (shader != null)
        {
            var material = new ShaderMaterial { Shader = shader };
            material.SetShaderParameter("soften_amount", .35f);
            material.SetShaderParameter("sharpen_amount", .08f);
            material.SetShaderParameter("sample_radius", 1.6f);
            material.SetShaderParameter("brightness", 1f);
            display.Material = material;
        }

        return display;
    }

    private static TextureRect CreateGlowLayer(Texture2D texture)
    {
        var glowLayer = new TextureRect
        {
            Name = GlowLayerName,
            Texture = texture,
            MouseFilter = Control.MouseFilterEnum.Ignore,
            ExpandMode = TextureRect.ExpandModeEnum.IgnoreSize,
            StretchMode = TextureRect.StretchModeEnum.Scale,
            Size = TextureSize,
            SelfModulate = new Color(1f, 1f, 1f, 1f)
        };

        // Without this shader the glow layer has no material. The flame-off postfix then finds no
        // material and returns before tinting the base layer as well.
        Shader? shader = ResourceLoader.Load<Shader>(GlowShaderPath, cacheMode: ResourceLoader.CacheMode.Reuse);
        if (shader != null)
        {
            var material = new ShaderMaterial { Shader = shader };
            material.SetShaderParameter("glow_color", new Color(.72f, 1f, .46f, .52f));
            material.SetShaderParameter("glow_intensity", 1.34f);
            material.SetShaderParameter("base_strength", .28f);
            material.SetShaderParameter("pulse_amount", 1f);
            material.SetShaderParameter("layer_brightness", 1f);
            glowLayer.Material = material;
        }

        return glowLayer;
    }

    /// <summary>
    /// Builds a 4.8 s looping sway with position, rotation and scale keys at 0, 1.1, 2.4, 3.5 and
    /// 4.8 s. The last key equals the first, so the linear loop wraps without a jump. For example,
    /// at 1.1 s the overlay sits at (34, −14) in view-root space, turned 0.036 rad and scaled
    /// 1.025.
    /// </summary>
    private static AnimationPlayer CreateOverlayAnimator(TextureRect overlayLayer)
    {
        var animationPlayer = new AnimationPlayer
        {
            Name = OverlayAnimatorName
        };

        var animation = new Animation
        {
            Length = 4.8f,
            LoopMode = Animation.LoopModeEnum.Linear
        };

        int positionTrack = animation.AddTrack(Animation.TrackType.Value);
        animation.TrackSetPath(positionTrack, $"{overlayLayer.Name}:position");
        animation.TrackInsertKey(positionTrack, 0.0, Vector2.Zero);
        animation.TrackInsertKey(positionTrack, 1.1f, new Vector2(34f, -14f));
        animation.TrackInsertKey(positionTrack, 2.4f, new Vector2(-30f, 12f));
        animation.TrackInsertKey(positionTrack, 3.5, new Vector2(19f, 6f));
        animation.TrackInsertKey(positionTrack, 4.8f, Vector2.Zero);

        int rotationTrack = animation.AddTrack(Animation.TrackType.Value);
        animation.TrackSetPath(rotationTrack, $"{overlayLayer.Name}:rotation");
        animation.TrackInsertKey(rotationTrack, 0.0, 0.0f);
        animation.TrackInsertKey(rotationTrack, 1.1f, 0.036f);
        animation.TrackInsertKey(rotationTrack, 2.4f, -0.029f);
        animation.TrackInsertKey(rotationTrack, 3.5, 0.018f);
        animation.TrackInsertKey(rotationTrack, 4.8f, 0.0f);

        int scaleTrack = animation.AddTrack(Animation.TrackType.Value);
        animation.TrackSetPath(scaleTrack, $"{overlayLayer.Name}:scale");
        animation.TrackInsertKey(scaleTrack, 0.0, Vector2.One);
        animation.TrackInsertKey(scaleTrack, 1.1f, new Vector2(1.025f, 1.025f));
        animation.TrackInsertKey(scaleTrack, 2.4f, new Vector2(.985f, .985f));
        animation.TrackInsertKey(scaleTrack, 3.5, new Vector2(1.015f, 1.015f));
        animation.TrackInsertKey(scaleTrack, 4.8f, Vector2.One);

        // An empty library name makes this the default library, so the animation is addressed
        // simply as overlay_sway. Autoplay starts it once the player is in the tree.
        animationPlayer.AddAnimationLibrary(string.Empty, new AnimationLibrary());
        animationPlayer.GetAnimationLibrary(string.Empty).AddAnimation("overlay_sway", animation);
        animationPlayer.AssignedAnimation = "overlay_sway";
        animationPlayer.Autoplay = "overlay_sway";

        return animationPlayer;
    }

    /// <summary>
    /// This path mirrors the nesting built in InjectBoobaLayers. It returns null when no art was
    /// injected or the glow layer has no ShaderMaterial.
    /// </summary>
    internal static ShaderMaterial? GetGlowMaterial(NRestSiteCharacter root)
    {
        TextureRect? glowLayer = root.GetNodeOrNull<TextureRect>($"ControlRoot/{ArtRootName}/{ViewportName}/{ViewRootName}/{GlowLayerName}");
        return glowLayer?.Material as ShaderMaterial;
    }

    internal static TextureRect? GetBaseLayer(NRestSiteCharacter root)
    {
        return root.GetNodeOrNull<TextureRect>($"ControlRoot/{ArtRootName}/{ViewportName}/{ViewRootName}/{BaseLayerName}");
    }
}

// === Rest site: flame off ===
// The injected art glows through a shader rather than Godot lights, so when the
// flame glow is hidden, stop the pulse, tint the base layer gray and fade the
// glow layer over 0.25s.
[HarmonyPatch(typeof(NRestSiteCharacter), nameof(NRestSiteCharacter.HideFlameGlow))]
public static class PatchNecrobinderRestSiteHideFlameGlow
{
    [HarmonyPostfix]
    public static void Postfix(NRestSiteCharacter __instance)
    {
        if (__instance.Player?.Character is not Necrobinder)
        {
            return;
        }

        ShaderMaterial? material = PatchNecrobinderRestSite.GetGlowMaterial(__instance);
        if (material == null)
        {
            return;
        }

        // Setting the pulse to zero stops the glow pulsing before the brightness fade starts.
        material.SetShaderParameter("pulse_amount", 0f);

        TextureRect? baseLayer = PatchNecrobinderRestSite.GetBaseLayer(__instance);
        if (baseLayer != null)
        {
            // CreateTween needs the node in the scene tree; outside it, the final tint is applied
            // at once.
            if (__instance.IsInsideTree())
            {
                Tween baseTween = __instance.CreateTween();
                baseTween.TweenProperty(baseLayer, "modulate", PatchNecrobinderRestSite.FlameOffBaseTint, .25);
            }
            else
            {
                baseLayer.Modulate = PatchNecrobinderRestSite.FlameOffBaseTint;
            }
        }

        if (__instance.IsInsideTree())
        {
            Tween glowTween = __instance.CreateTween();
            // The tween drives the shader parameter through a callback and always starts from 1,
            // whatever the current value. With the default linear transition it passes 0.85 at
            // 0.125 s and reaches 0.7 at 0.25 s.
            glowTween.TweenMethod(
                Callable.From((float value) => material.SetShaderParameter("layer_brightness", value)),
                1f,
                PatchNecrobinderRestSite.FlameOffGlowBrightness,
                .25);
        }
        else
        {
            material.SetShaderParameter("layer_brightness", PatchNecrobinderRestSite.FlameOffGlowBrightness);
        }
    }
}
