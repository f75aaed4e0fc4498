/*
 * Checks NMerchantCharacter after it enters a scene tree with the mod loaded. With the Necrobinder
 * skeleton data it is scaled to 0.15, moved, loses HeadBoneNode and loops relaxed_loop or, when
 * the skeleton lacks it, idle_loop. With data at another character's path it keeps scale 1 and
 * HeadBoneNode. With no data the InvalidOperationException that MegaSprite.GetAnimationState
 * throws for a sprite with no animation state must still reach the caller.
 */
using System;
using Godot;
using MegaCrit.Sts2.Core.Nodes.Screens.Shops;
using Xunit;

namespace BoobaNecrobinderMod.Tests;

[Collection(nameof(ModCollection))]
public class MerchantTests
{
    [Theory]
    [InlineData("relaxed_loop")]
    [InlineData("idle_loop")] // the skeleton lacks relaxed_loop
    public void NecrobinderMerchantIsShrunkPlaysItsIdleAndLosesTheFire(string idle)
    {
        // Each case puts "die" plus the given idle, so the first case has relaxed_loop and the
        // second has only idle_loop to fall back on.
        SpineSprite sprite = ReadyMerchant(ModFixture.PutBoobaSkeleton("die", idle));

        Assert.Equal(new Vector2(0.15f, 0.15f), sprite.Scale);
        Assert.Equal(new Vector2(40f, -250f), sprite.Position);
        Assert.Equal((idle, true), (sprite.GetAnimationState()!.CurrentAnimation, sprite.GetAnimationState()!.Loop));
        Assert.Null(sprite.GetNodeOrNull<Node>("HeadBoneNode"));
    }

    [Fact]
    public void AnotherCharactersMerchantIsUntouched()
    {
        var ironclad = new SpineSkeletonDataResource();
        // TakeOverPath files this data in the loader's cache under the Ironclad path, so only the
        // path tells it apart from the Necrobinder case.
        ironclad.TakeOverPath("res://animations/characters/ironclad/ironclad_skel_data.tres");

        SpineSprite sprite = ReadyMerchant(ironclad);

        Assert.Equal(Vector2.One, sprite.Scale);
        Assert.NotNull(sprite.GetNodeOrNull<Node>("HeadBoneNode"));
    }

    [Fact]
    public void ReadyWithoutSkeletonDataStillThrowsToTheCaller()
    {
        Assert.Throws<InvalidOperationException>(() => ReadyMerchant(null));
    }

    private static SpineSprite ReadyMerchant(SpineSkeletonDataResource? skeletonData)
    {
        var merchant = new NMerchantCharacter(skeletonData);
        // Adding the merchant to the root of a fresh SceneTree is what runs _Ready, where the idle
        // is played or the exception is thrown.
        new SceneTree().Root.AddChild(merchant);
        return merchant.GetNodeOrNull<SpineSprite>("SpineSprite")!;
    }
}
