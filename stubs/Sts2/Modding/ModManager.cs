// Stand-in for the game's mod loader. A folder holding the pack's files stands for the mod's .pck.
using System.IO;
using System.Reflection;
using System.Text.Json;
using Godot;
using HarmonyLib;

namespace MegaCrit.Sts2.Core.Modding;

public class ModManifest
{
    public string Id { get; set; } = string.Empty;

    public string Author { get; set; } = string.Empty;

    public bool HasPck { get; set; }

    public bool HasDll { get; set; }
}

public static class ModManager
{
    private static readonly JsonSerializerOptions ManifestOptions = new() { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower };

    // The game's steps for a mod with no [ModInitializer] type, as this one is.
    public static ModManifest LoadMod(string folder)
    {
        ModManifest manifest = JsonSerializer.Deserialize<ModManifest>(File.ReadAllText(Path.Combine(folder, "mod_manifest.json")), ManifestOptions)!;
        Assembly? assembly = manifest.HasDll ? Assembly.LoadFrom(Path.Combine(folder, $"{manifest.Id}.dll")) : null;
        if (manifest.HasPck) ProjectSettings.LoadResourcePack(folder);
        if (assembly != null) new Harmony($"{manifest.Author}.{manifest.Id}").PatchAll(assembly);
        return manifest;
    }
}
