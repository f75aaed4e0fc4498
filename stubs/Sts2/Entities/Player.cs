// Stand-in for the game's player: the character it plays.
using MegaCrit.Sts2.Core.Models;

namespace MegaCrit.Sts2.Core.Entities.Players;

public class Player
{
    public Player(CharacterModel character)
    {
        Character = character;
    }

    public CharacterModel Character { get; }
}
