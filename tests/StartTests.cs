/*
 * Checks how the mod starts. Loading it through ModFixture must patch exactly nine game methods,
 * owned by the Harmony id built from the manifest's author and id. The private entry
 * GodotPlugins.Game.Main.InitializeFromGameProject in the mod's assembly must succeed on the first
 * call and fail on the second.
 */
using System;
using System.Linq;
using System.Reflection;
using Godot.NativeInterop;
using HarmonyLib;
using Xunit;

namespace BoobaNecrobinderMod.Tests;

[Collection(nameof(ModCollection))]
public class StartTests
{
    [Fact]
    public void LoadingPatchesExactlyTheNineGameMethodsUnderTheAuthorAndId()
    {
        // Only patches owned by the mod's id are counted, and the names are sorted so the
        // comparison does not depend on the order Harmony reports them in.
        string[] patched = Harmony.GetAllPatchedMethods()
            .Where(method => Harmony.GetPatchInfo(method).Owners.Contains("SELROVIK.BoobaNecrobinderMod"))
            .Select(method => $"{method.DeclaringType!.Name}.{method.Name}")
            .Order()
            .ToArray();

        Assert.Equal(
            [
                "CharacterModel.CreateVisuals", "CharacterModel.GenerateAnimator", "CreatureAnimator.OnAnimationCompleted",
                "NCombatRoom.SetUpBackground", "NCombatSceneContainer._Ready", "NCombatSceneContainer.OnWindowChange",
                "NMerchantCharacter._Ready", "NRestSiteCharacter._Ready", "NRestSiteCharacter.HideFlameGlow"
            ],
            patched);
    }

    [Fact]
    public unsafe void GameMainInitSucceedsOnceThenFailsOnTheResolverAlreadySet()
    {
        MethodInfo init = typeof(PatchNecrobinderVisuals).Assembly.GetType("GodotPlugins.Game.Main")!
            .GetMethod("InitializeFromGameProject", BindingFlags.NonPublic | BindingFlags.Static)!;
        // The entry is called through an unmanaged function pointer with four arguments that
        // returns godot_bool, as the engine calls it; zero pointers are passed, and the stub
        // bridge and interop methods that take such pointers do nothing with them.
        var entry = (delegate* unmanaged<IntPtr, IntPtr, IntPtr, int, godot_bool>)init.MethodHandle.GetFunctionPointer();

        Assert.Equal(godot_bool.True, entry(IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, 0));
        // The second call must return False; the test name ties this to the DLL import resolver,
        // and .NET's NativeLibrary.SetDllImportResolver throws InvalidOperationException when an
        // assembly already has a resolver.
        Assert.Equal(godot_bool.False, entry(IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, 0));
    }
}
