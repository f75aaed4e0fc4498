// Stand-in for the game's combat nodes. The game's own layout is not rebuilt.
using Godot;

namespace MegaCrit.Sts2.Core.Nodes.Combat;

public class NCreatureVisuals : Node2D
{
}

public class NCombatBackground : Control
{
}

public class NCombatSceneContainer : Control
{
    public NCombatSceneContainer()
    {
        AddChild(new Control { Name = "BgContainer" });
    }

    public override void _Ready()
    {
        GetTree()!.Root.SizeChanged += OnWindowChange;
    }

    public void OnWindowChange()
    {
    }
}
