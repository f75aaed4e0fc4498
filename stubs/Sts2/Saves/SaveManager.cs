// Stand-in for the game's save manager: the settings save that holds the MSAA choice.
namespace MegaCrit.Sts2.Core.Saves;

public class SaveManager
{
    public static SaveManager Instance { get; } = new();

    public SettingsSave SettingsSave { get; } = new();
}

public class SettingsSave
{
    public int Msaa { get; set; }
}
