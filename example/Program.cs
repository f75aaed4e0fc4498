// The host's part: loads the mod from this program's output folder the way the game does, then plays each job once.
using System;
using System.Reflection;
using HarmonyLib;
using MegaCrit.Sts2.Core.Modding;

ModManifest manifest = ModManager.LoadMod(AppContext.BaseDirectory);
Console.WriteLine($"Loaded mod {manifest.Id}");
foreach (MethodBase method in Harmony.GetAllPatchedMethods())
{
    Console.WriteLine($"  patched by {string.Join(", ", Harmony.GetPatchInfo(method).Owners)}: {method.DeclaringType!.Name}.{method.Name}");
}
