using MegaCrit.Sts2.Core.Nodes.Combat;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using Godot;
using HarmonyLib;

// === STS2 combat background aspect adjustment for wide aspect ratios ===
//
// When the window is wider than 16:9, the combat background is stretched
// horizontally so it covers the wider viewport.
//
// _Ready fires once at scene load. OnWindowChange fires on any later window
// resize (fullscreen toggle, mode switch) so we re-apply when the window changes.
//
// %BgContainer is set to .9 scale so the scaled-down background shows extra height.

[HarmonyPatch(typeof(NCombatSceneContainer), nameof(NCombatSceneContainer._Ready))]
public static class PatchCombatBackgroundAspectReady
{
    /// <summary>
    /// Runs after _Ready and sets %BgContainer and the room background stretch for the window size
    /// at scene load.
    /// </summary>
    [HarmonyPostfix]
    public static void Postfix(NCombatSceneContainer __instance)
    {
        ApplyWideAspectBackgroundScale(__instance);
    }

    /// <summary>
    /// Sets %BgContainer to 0.9 for any window shape. It re-applies the room background stretch
    /// only when this container is the active combat room's %CombatSceneContainer.
    /// </summary>
    internal static void ApplyWideAspectBackgroundScale(NCombatSceneContainer container)
    {
        Control? bgContainer = container.GetNodeOrNull<Control>("%BgContainer");
        Window? window = container.GetTree()?.Root;

        // A zero-height window would divide by zero below. A missing node means there is nothing
        // to scale yet.
        if (bgContainer == null || window == null || window.Size.Y <= 0)
        {
            return;
        }

        float aspect = (float)window.Size.X / window.Size.Y;

        if (aspect <= PatchCombatRoomBackgroundSetup.WideAspectThreshold)
        {
            bgContainer.Scale = Vector2.One * .9f;
            if (NCombatRoom.Instance?.GetNodeOrNull<Control>("%CombatSceneContainer") == container)
            {
                PatchCombatRoomBackgroundSetup.ApplyBackgroundRootScale(NCombatRoom.Instance);
            }
            return;
        }

        bgContainer.Scale = Vector2.One * .9f;
        if (NCombatRoom.Instance?.GetNodeOrNull<Control>("%CombatSceneContainer") == container)
        {
            PatchCombatRoomBackgroundSetup.ApplyBackgroundRootScale(NCombatRoom.Instance);
        }
    }
}

[HarmonyPatch(typeof(NCombatSceneContainer), nameof(NCombatSceneContainer.OnWindowChange))]
public static class PatchCombatBackgroundAspectWindowChange
{
    [HarmonyPostfix]
    public static void Postfix(NCombatSceneContainer __instance)
    {
        PatchCombatBackgroundAspectReady.ApplyWideAspectBackgroundScale(__instance);
    }
}

[HarmonyPatch(typeof(NCombatRoom), nameof(NCombatRoom.SetUpBackground))]
public static class PatchCombatRoomBackgroundSetup
{
    /// <summary>
    /// 16:9 as a float (16 / 9 = 1.7777778). Windows at or below this keep the background at scale
    /// 1.
    /// </summary>
    internal const float WideAspectThreshold = 1.7777778f;

    [HarmonyPostfix]
    public static void Postfix(NCombatRoom __instance)
    {
        ApplyBackgroundRootScale(__instance);
    }

    internal static void ApplyBackgroundRootScale(NCombatRoom room)
    {
        NCombatBackground? background = room.Background;
        Window? window = room.GetTree()?.Root;

        if (background == null || window == null || window.Size.Y <= 0)
        {
            return;
        }

        float aspect = (float)window.Size.X / window.Size.Y;

        if (aspect <= WideAspectThreshold)
        {
            // Keep vanilla 16:9 (and narrower) windows on the default path.
            background.Scale = Vector2.One;
        } else
        {
            // Stretch horizontally on wide windows so the background covers the extra width.
            float stretch = Mathf.Remap(aspect, WideAspectThreshold, 2.3888888f, 1f, 1.18f);
            // Remap maps 16:9 to 1.0 and 2.3888888 to 1.18 linearly, and extrapolates beyond that.
            // For example, aspect 2.0833 gives 1.09. The clamp caps the stretch at 1.22, which is
            // reached near aspect 2.52.
            stretch = Mathf.Clamp(stretch, 1f, 1.22f);
            // Only X is stretched, and height stays at 1.
            background.Scale = new Vector2(stretch, 1f);
        }
    }
}
