/*
 * Checks that, with the mod loaded, a combat room in a 1920x1080 window scales its BgContainer to
 * 0.9 and leaves the background at 1. It then checks that resizing the root window stretches the
 * background on X only, up to a clamp of 1.22, and puts it back to 1 at 16:9. Each Size assignment
 * is expected to reach the mod through the SizeChanged handler that NCombatSceneContainer._Ready
 * hooks to OnWindowChange.
 */
using Godot;
using MegaCrit.Sts2.Core.Nodes.Rooms;
using Xunit;

namespace BoobaNecrobinderMod.Tests;

/// <summary>
/// Joining ModCollection makes xUnit build ModFixture once before these tests, so the mod is loaded
/// and its patches are in place when the room is made.
/// </summary>
[Collection(nameof(ModCollection))]
public class CombatBackgroundTests
{
    [Fact]
    public void WiderWindowsStretchTheBackgroundUpToTheClampAndBackTo16By9()
    {
        var tree = new SceneTree();
        tree.Root.Size = new Vector2I(1920, 1080);
        var room = new NCombatRoom();
        // Adding the room to the root runs _Ready, which sets Instance and builds the background
        // before the first checks.
        tree.Root.AddChild(room);
        Assert.Equal(new Vector2(0.9f, 0.9f), room.GetNodeOrNull<Control>("%BgContainer")!.Scale);
        Assert.Equal(Vector2.One, room.Background!.Scale);

        tree.Root.Size = new Vector2I(2560, 1080);
        // A 2560x1080 window must give about 1.1745 on X, within 0.0005, while Y stays 1.
        Assert.Equal(1.1745f, room.Background.Scale.X, 0.0005f);
        Assert.Equal(1f, room.Background.Scale.Y);

        // At 3840x1080, a 32:9 window, X stops at the clamp of 1.22 instead of growing further.
        tree.Root.Size = new Vector2I(3840, 1080);
        Assert.Equal(new Vector2(1.22f, 1f), room.Background.Scale);

        // Back to 16:9, the window change puts the background back to 1.
        tree.Root.Size = new Vector2I(1920, 1080);
        Assert.Equal(Vector2.One, room.Background.Scale);
    }
}
