using System;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using MegaCrit.Sts2.Core.Nodes.Screens.Shops;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using Godot;
using HarmonyLib;
using System.Reflection;

// === Necrobinder merchant patch ===
//
// This patch uses scale to shrink the SpineSprite to fit the inspection panel.
//        Necrobinder artboard: w=1894 square. Scale 0.15 -> ~284px wide.
//        Fire VFX (HeadBoneNode child) deleted — booba has own fire.
//
// Idle: "relaxed_loop" (booba's idle animation).

[HarmonyPatch(typeof(NMerchantCharacter), nameof(NMerchantCharacter._Ready))]
public static class PatchNecrobinderMerchant
{
    private const string MerchantIdleAnimation = "relaxed_loop";
    private const string FallbackIdleAnimation = "idle_loop";

    // Finalizer runs even if _Ready throws; the original exception is passed through.
    [HarmonyFinalizer]
    public static Exception? Finalizer(
        NMerchantCharacter __instance, Exception? __exception)
    {
        // Any failure in these adjustments is logged and swallowed, so it cannot replace an
        // exception thrown by _Ready.
        try
        {
            var spineSprite = __instance.GetNodeOrNull<Node>("SpineSprite");
            if (spineSprite == null || !GodotObject.IsInstanceValid(spineSprite))
                return __exception;

            var skeletonData = spineSprite.Get("skeleton_data_res").As<Resource>();
            // This is a case-sensitive substring match on the skeleton resource path. Other
            // merchant skeletons are left alone.
            if (skeletonData == null ||
                !skeletonData.ResourcePath.Contains("necrobinder"))
                return __exception;

            GD.Print("[SELROVIK] Merchant Finalizer: Necrobinder detected");

            // Override scale and position: shrink the square artboard
            // and shift it up (-250) relative to the center anchor.
            if (spineSprite is Node2D node2D)
            {
                // Artboard 1894 px wide × 0.15 ≈ 284 px.
                node2D.Scale = new Vector2(0.15f, 0.15f);
                node2D.Position = new Vector2(40f, -250f);
                GD.Print($"[SELROVIK] Merchant: Applied scale={node2D.Scale} position={node2D.Position}");
            }

            var mega = new MegaSprite(spineSprite);
            // Prefers "relaxed_loop" and falls back to "idle_loop". If neither exists, the current
            // animation is left playing and an error is logged.
            string idleAnimation = mega.HasAnimation(MerchantIdleAnimation)
                ? MerchantIdleAnimation
                : FallbackIdleAnimation;

            if (mega.HasAnimation(idleAnimation))
            {
                mega.GetAnimationState().SetAnimation(idleAnimation, true);
                GD.Print($"[SELROVIK] Merchant: Playing idle animation={idleAnimation}");
            }
            else
            {
                GD.PrintErr($"[SELROVIK] Merchant: Missing idle animations={MerchantIdleAnimation} / {FallbackIdleAnimation}");
            }

            // Remove fire VFX (HeadBoneNode is a child of SpineSprite)
            var fireNode = spineSprite.GetNodeOrNull<Node>("HeadBoneNode");
            if (fireNode != null && GodotObject.IsInstanceValid(fireNode))
            {
                GD.Print("[SELROVIK] Merchant: Removing fire VFX node");
                // QueueFree removes the node at the end of the frame, not immediately.
                fireNode.QueueFree();
            }
            else
            {
                GD.Print("[SELROVIK] Merchant: HeadBoneNode not found");
            }
        }
        catch (Exception ex)
        {
            GD.PrintErr($"[SELROVIK] Merchant patch error: {ex.Message}");
        }

        // Returning __exception unchanged passes the original error through, or null when _Ready
        // succeeded.
        return __exception;
    }
}
