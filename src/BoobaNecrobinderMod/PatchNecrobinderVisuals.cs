/*
 * A Harmony postfix on CharacterModel.CreateVisuals reworks the combat visuals built for the
 * Necrobinder and leaves every other character's visuals as built. It first applies the saved MSAA
 * setting to the viewport holding the visuals. It then swaps the skeleton data resource on the
 * %Visuals node, rescales and offsets that node, and frees its HeadBoneNode child. Last, it pushes
 * each skin attachment onto its slot on the skeleton read after the swap. A missing node or
 * resource is logged and ends the postfix early, and errors in the MSAA and attachment steps are
 * logged rather than thrown.
 */
using System;
using Godot;
using HarmonyLib;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Characters;
using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Saves;

[HarmonyPatch(typeof(CharacterModel), nameof(CharacterModel.CreateVisuals))]
public static class PatchNecrobinderVisuals
{
    [HarmonyPostfix]
    public static void Postfix(CharacterModel __instance, ref NCreatureVisuals __result)
    {
        if (__instance is not Necrobinder) return;
        if (__result == null || !GodotObject.IsInstanceValid(__result)) { GD.PrintErr("[SELROVIK] ERROR: combat visuals are null or invalid"); return; }

        ApplyConfiguredMsaa(__result);

        // The % prefix is Godot's scene-unique-name lookup, so the node is found by name without
        // knowing its depth in the scene.
        var visualsNode = __result.GetNodeOrNull<Node>("%Visuals");
        if (visualsNode == null || !GodotObject.IsInstanceValid(visualsNode)) { GD.PrintErr("[SELROVIK] ERROR: %Visuals node not found"); return; }

        // CacheMode.Reuse hands back the cached instance if one is already loaded, so repeated
        // visual creation shares one resource.
        var resource = ResourceLoader.Load<Resource>("res://animations/characters/necrobinder/necrobinder_skel_data.tres", cacheMode: ResourceLoader.CacheMode.Reuse);
        if (resource == null) { GD.PrintErr("[SELROVIK] ERROR: Failed to load necrobinder_skel_data.tres"); return; }

        // Set by property name because the node is only typed as Node here, so the string must
        // match the script property exactly.
        visualsNode.Set("skeleton_data_res", resource);

        // The transform change only applies when the node is a Node2D, and other node types keep
        // their transform.
        if (visualsNode is Node2D node2D)
        {
            node2D.Scale = new Vector2(0.12f, 0.12f);
            node2D.Position = new Vector2(40f, -250f);
        }

        // Remove HeadBoneNode from the visuals
        var headNode = visualsNode.GetNodeOrNull<Node>("HeadBoneNode");
        if (headNode != null && GodotObject.IsInstanceValid(headNode))
        {
            // QueueFree defers the removal to the end of the frame, so the node still exists for
            // the rest of this method.
            headNode.QueueFree();
        }

        // Force the skin's attachments onto their slots
        try
        {
            // These calls go by method name at runtime, so a missing method or unexpected return
            // type lands in the catch and the visuals are still returned.
            var skeleton = visualsNode.Call("get_skeleton").As<GodotObject>();
            var targetSkin = skeleton?.Call("get_skin").As<GodotObject>();
            var slots = skeleton?.Call("get_slots").As<Godot.Collections.Array>();
            if (skeleton != null && targetSkin != null && slots != null)
            {
                var targetAttachments = targetSkin.Call("get_attachments").As<Godot.Collections.Array>();
                if (targetAttachments != null)
                {
                    foreach (var entryVariant in targetAttachments)
                    {
                        var entry = entryVariant.As<GodotObject>();
                        if (entry == null) continue;
                        int slotIndex = entry.Call("get_slot_index").AsInt32();
                        var attachment = entry.Call("get_attachment");
                        // Nil entries are skipped so that an empty skin entry never clears a slot.
                        if (attachment.VariantType == Variant.Type.Nil) continue;
                        // Indices past the end of the slot list are skipped, for example index 5
                        // when there are 5 slots.
                        if (slotIndex < slots.Count)
                        {
                            var targetSlot = slots[slotIndex].As<GodotObject>();
                            targetSlot?.Call("set_attachment", attachment);
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            GD.PrintErr($"[SELROVIK] Error forcing attachments: {ex.Message}");
        }
    }

    /// <summary>
    /// A node outside the scene tree has no viewport, so MSAA is left unchanged for it; exceptions
    /// are logged so the postfix continues.
    /// </summary>
    private static void ApplyConfiguredMsaa(Node root)
    {
        try
        {
            var viewport = root.GetViewport();
            if (viewport == null)
            {
                return;
            }

            RenderingServer.ViewportSetMsaa2D(viewport.GetViewportRid(), GetConfiguredMsaa());
        }
        catch (Exception exception)
        {
            GD.PrintErr($"[SELROVIK] Failed to apply viewport MSAA: {exception.Message}");
        }
    }

    /// <summary>
    /// A saved value of 4 maps to Msaa4X, while a missing save or any value other than 2, 4 or 8
    /// (such as 3) disables MSAA.
    /// </summary>
    private static RenderingServer.ViewportMsaa GetConfiguredMsaa()
    {
        return (SaveManager.Instance?.SettingsSave?.Msaa ?? 0) switch
        {
            2 => RenderingServer.ViewportMsaa.Msaa2X,
            4 => RenderingServer.ViewportMsaa.Msaa4X,
            8 => RenderingServer.ViewportMsaa.Msaa8X,
            _ => RenderingServer.ViewportMsaa.Disabled
        };
    }

}
