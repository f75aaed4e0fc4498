/*
 * Checks the mod's changes to combat visuals. The Necrobinder's spine sprite gets the skeleton
 * data that ModFixture puts at the Necrobinder path, a set scale and position, no HeadBoneNode,
 * and the skin's attachments on its slots, while the Ironclad's sprite stays as
 * CharacterModel.CreateVisuals built it. The death path is driven through CreatureAnimator: the
 * "Dead" trigger plays "die", and on completion "die_idle" loops when the skeleton has it.
 * Otherwise the non-looping die_idle state from GenerateAnimator plays.
 */
using System.Linq;
using System.Reflection;
using Godot;
using MegaCrit.Sts2.Core.Animation;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Characters;
using Xunit;

namespace BoobaNecrobinderMod.Tests;

[Collection(nameof(ModCollection))]
public class CombatVisualsTests
{
    [Fact]
    public void NecrobinderVisualsGetTheBoobaSkeletonWithTheSkinsAttachmentsOnTheirSlots()
    {
        // The data must be in place before the visuals are built, because ResourceLoader.Load
        // returns a resource cached under its path (TakeOverPath fills that cache) without reading
        // any file.
        SpineSkeletonDataResource booba = ModFixture.PutBoobaSkeleton("idle_loop", "die", "die_idle");

        SpineSprite visuals = Visuals(new Necrobinder());

        Assert.Same(booba, visuals.SkeletonDataRes);
        Assert.Equal(new Vector2(0.12f, 0.12f), visuals.Scale);
        Assert.Equal(new Vector2(40f, -250f), visuals.Position);
        Assert.Null(visuals.GetNodeOrNull<Node>("HeadBoneNode"));
        // The entries for the missing slot and with no attachment are skipped; the others land.
        Assert.Equal(["booba_body", "booba_chest"], visuals.GetSkeleton()!.GetSlots().Select(slot => slot.As<SpineSlot>().GetAttachment()));
    }

    [Fact]
    public void IroncladVisualsAreUntouched()
    {
        // Skeleton data is put in place here too, so the untouched result comes from the character
        // being Ironclad, not from missing data.
        ModFixture.PutBoobaSkeleton("idle_loop");

        SpineSprite visuals = Visuals(new Ironclad());

        Assert.Null(visuals.SkeletonDataRes);
        Assert.Equal(Vector2.One, visuals.Scale);
        Assert.NotNull(visuals.GetNodeOrNull<Node>("HeadBoneNode"));
    }

    [Fact]
    public void NecrobinderLoopsDieIdleOnceDieCompletes()
    {
        ModFixture.PutBoobaSkeleton("idle_loop", "die", "die_idle");
        (SpineAnimationState spine, CreatureAnimator animator) = Die(new Necrobinder());

        // With "die" current, completing it moves to that state's NextState; the checks below fix
        // which die_idle the mod makes.
        animator.OnAnimationCompleted();

        Assert.Equal(("die_idle", true), (spine.CurrentAnimation, spine.Loop));
        // The private _currentState is read by reflection to check that the animator's own state,
        // not only the spine track, became a looping die_idle, so the animator and the sprite
        // agree.
        var state = (AnimState)typeof(CreatureAnimator).GetField("_currentState", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(animator)!;
        Assert.Equal(("die_idle", true), (state.Id, state.IsLooping));
    }

    [Fact]
    public void WithoutDieIdleInTheSkeletonTheGamesDieIdlePlaysOnceNotLooping()
    {
        // The skeleton lacks die_idle here, so the expected state is the one GenerateAnimator
        // built with isLooping left false.
        ModFixture.PutBoobaSkeleton("idle_loop", "die");
        (SpineAnimationState spine, CreatureAnimator animator) = Die(new Necrobinder());

        animator.OnAnimationCompleted();

        Assert.Equal(("die_idle", false), (spine.CurrentAnimation, spine.Loop));
    }

    /// <summary>
    /// Looks up the SpineSprite that CreateVisuals names "Visuals"; the '%' prefix is Godot's
    /// unique-name lookup.
    /// </summary>
    private static SpineSprite Visuals(CharacterModel character) => character.CreateVisuals().GetNodeOrNull<SpineSprite>("%Visuals")!;

    // Makes the character's animator on its visuals and fires "Dead": the spine then plays "die".
    private static (SpineAnimationState, CreatureAnimator) Die(CharacterModel character)
    {
        SpineSprite visuals = Visuals(character);
        // Constructing the animator plays idle_loop on the sprite at once, so the sprite needs an
        // animation state even before the trigger.
        CreatureAnimator animator = character.GenerateAnimator(new MegaSprite(visuals));
        animator.SetTrigger("Dead");
        SpineAnimationState spine = visuals.GetAnimationState()!;
        // Checked here so that each test starts its completion step from "die".
        Assert.Equal("die", spine.CurrentAnimation);
        return (spine, animator);
    }
}
