// Stand-in for the game's combat room: it puts the combat background into its scene container.
using Godot;
using MegaCrit.Sts2.Core.Nodes.Combat;

namespace MegaCrit.Sts2.Core.Nodes.Rooms;

public class NCombatRoom : Control
{
    public NCombatRoom()
    {
        AddChild(new NCombatSceneContainer { Name = "CombatSceneContainer" });
    }

    public static NCombatRoom? Instance { get; private set; }

    public NCombatBackground? Background { get; private set; }

    public override void _Ready()
    {
        Instance = this;
        SetUpBackground();
    }

    public void SetUpBackground()
    {
        Background = new NCombatBackground();
        GetNodeOrNull<Control>("%BgContainer")!.AddChild(Background);
    }
}
