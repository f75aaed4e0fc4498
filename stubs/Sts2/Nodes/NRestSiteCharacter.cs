// Stand-in for the game's rest site character. The game's own flame, light and sound are not rebuilt.
using Godot;
using MegaCrit.Sts2.Core.Entities.Players;

namespace MegaCrit.Sts2.Core.Nodes.RestSite;

public class NRestSiteCharacter : Node2D
{
    public NRestSiteCharacter(Player player)
    {
        Player = player;
        AddChild(new Control { Name = "ControlRoot" });
        AddChild(new Node2D { Name = "Necro" });
        AddChild(new Node2D { Name = "NecroFire" });
    }

    public Player Player { get; }

    public override void _Ready()
    {
    }

    public void HideFlameGlow()
    {
    }
}
