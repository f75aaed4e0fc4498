// Stand-in for the game's playable characters that this mod tells apart.
namespace MegaCrit.Sts2.Core.Models.Characters;

public sealed class Necrobinder : CharacterModel;

public sealed class Ironclad : CharacterModel;
