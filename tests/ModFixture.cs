using System;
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
        Manifest = ModManager.LoadMod(AppContext.BaseDirectory);
    }

    public ModManifest Manifest { get; }
}

[CollectionDefinition(nameof(ModCollection))]
public sealed class ModCollection : ICollectionFixture<ModFixture>;
