using System;
using Godot;
using MegaCrit.Sts2.Core.Modding;
using Xunit;

// Patches and the game's statics are shared, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BoobaNecrobinderMod.Tests;

// Loads the mod once for all tests, from the tests' output folder, the way the game does.
public sealed class ModFixture
{
    public ModFixture()
    {
        // The output folder must hold mod_manifest.json, the dll named after the manifest Id, and
        // the pack files. The fixture is created once per collection, so the patches are applied
        // only once.
        Manifest = ModManager.LoadMod(AppContext.BaseDirectory);
    }

    public ModManifest Manifest { get; }

    // Stands in for the booba art: skeleton data with these animations, put at the necrobinder skeleton's path.
    // Its skin has an entry for a slot the skeleton lacks and one with no attachment, which are to be skipped.
    public static SpineSkeletonDataResource PutBoobaSkeleton(params string[] animations)
    {
        var data = new SpineSkeletonDataResource();
        data.AnimationNames.AddRange(animations);
        data.SlotNames.AddRange(["body", "chest"]);
        // Only slots 0 and 1 exist. Index 7 matches no slot, and (0, null) has no attachment, so
        // both entries must be skipped and slot 0 keeps booba_body.
        data.SkinEntries.AddRange([(0, "booba_body"), (7, "no_such_slot"), (1, "booba_chest"), (0, null)]);
        // Each call replaces the cached data at this path, so the patch sees the animation list
        // from the current test only.
        data.TakeOverPath("res://animations/characters/necrobinder/necrobinder_skel_data.tres");
        return data;
    }
}

/// <summary>
/// Every test class joins this collection, so they all share the single mod load.
/// </summary>
[CollectionDefinition(nameof(ModCollection))]
public sealed class ModCollection : ICollectionFixture<ModFixture>;
