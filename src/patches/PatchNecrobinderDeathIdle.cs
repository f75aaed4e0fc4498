/*
 * Makes the Necrobinder hold a looping die_idle pose after its death animation, driven by a
 * completion hook instead of the animator's own transition. When an animator is generated for a
 * Necrobinder whose skeleton has die_idle, the first postfix uses reflection to find the die
 * states reached through the any-state's Dead trigger, unlinks those that chain to die_idle, and
 * records the animator in a shared set. The second postfix checks that set on every animation
 * completion. When die has just finished, it starts die_idle looping and swaps the animator's
 * current state to match.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using MegaCrit.Sts2.Core.Animation;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Models;
using MegaCrit.Sts2.Core.Models.Characters;
using HarmonyLib;

[HarmonyPatch(typeof(CharacterModel), nameof(CharacterModel.GenerateAnimator))]
public static class PatchNecrobinderDeathIdle
{
    private const string DeathTrigger = "Dead";
    private const string DeathAnimation = "die";
    private const string DeathIdleAnimation = "die_idle";

    /// <summary>
    /// Only animators in this set get the completion handling. Membership is by reference, and the
    /// set is static, so both patches share it.
    /// </summary>
    private static readonly HashSet<CreatureAnimator> TrackedAnimators = new();
    /// <summary>
    /// These private fields are looked up by name. If one is renamed, the lookup gives null, and
    /// the ?. calls below turn each step into a no-op.
    /// </summary>
    private static readonly FieldInfo AnyStateField =
        AccessTools.Field(typeof(CreatureAnimator), "_anyState");
    internal static readonly FieldInfo CurrentStateField =
        AccessTools.Field(typeof(CreatureAnimator), "_currentState");
    internal static readonly FieldInfo SpineControllerField =
        AccessTools.Field(typeof(CreatureAnimator), "_spineController");
    private static readonly FieldInfo BranchedStatesField =
        AccessTools.Field(typeof(AnimState), "_branchedStates");

    [HarmonyPostfix]
    public static void Postfix(CharacterModel __instance, CreatureAnimator __result)
    {
        if (__instance is not Necrobinder || __result == null)
        {
            return;
        }

        if (SpineControllerField?.GetValue(__result) is not MegaSprite skeleton)
        {
            return;
        }

        // Skeletons without die_idle keep their unmodified transitions and are never tracked.
        if (!skeleton.HasAnimation(DeathIdleAnimation))
        {
            return;
        }

        foreach (var deathState in EnumerateDeathStates(__result))
        {
            // Clearing NextState stops the animator from moving to die_idle on its own, so the
            // completion postfix is the only way in. Death states that chain elsewhere are left
            // alone.
            if (deathState.NextState?.Id == DeathIdleAnimation)
            {
                deathState.NextState = null;
            }
        }

        // Track this animator so OnAnimationCompleted postfix knows to chain.
        TrackedAnimators.Add(__result);
    }

    private static IEnumerable<AnimState> EnumerateDeathStates(CreatureAnimator animator)
    {
        var anyState = AnyStateField?.GetValue(animator) as AnimState;
        // Nothing is yielded when the any-state has no branch dictionary or the dictionary has no
        // Dead key.
        if (BranchedStatesField?.GetValue(anyState) is not IDictionary branchedStates ||
            !branchedStates.Contains(DeathTrigger))
        {
            yield break;
        }

        if (branchedStates[DeathTrigger] is not IList deathBranches)
        {
            yield break;
        }

        foreach (object? branch in deathBranches)
        {
            if (branch == null) continue;
            // The branch's target state is read from a field named state on the branch's runtime
            // type, whether that field is public or not.
            FieldInfo? branchStateField = branch.GetType().GetField("state", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            // Only target states whose Id is die are yielded, so a Dead branch that leads to any
            // other state is skipped.
            if (branchStateField?.GetValue(branch) is not AnimState deathState || deathState.Id != DeathAnimation)
            {
                continue;
            }

            yield return deathState;
        }
    }

    internal static bool IsTracked(CreatureAnimator animator)
    {
        return TrackedAnimators.Contains(animator);
    }
}

[HarmonyPatch(typeof(CreatureAnimator), nameof(CreatureAnimator.OnAnimationCompleted))]
public static class PatchNecrobinderDeathIdleOnCompleted
{
    private const string DeathAnimation = "die";
    private const string DeathIdleAnimation = "die_idle";

    [HarmonyPostfix]
    public static void Postfix(CreatureAnimator __instance)
    {
        // Fast path: only trigger for animators that our GenerateAnimator patch touched.
        if (!PatchNecrobinderDeathIdle.IsTracked(__instance))
        {
            return;
        }

        var state = PatchNecrobinderDeathIdle.CurrentStateField?.GetValue(__instance) as AnimState;
        // Completion of any other animation, including die_idle's own loops, changes nothing.
        if (state?.Id != DeathAnimation)
        {
            return;
        }

        if (PatchNecrobinderDeathIdle.SpineControllerField?.GetValue(__instance) is not MegaSprite skeleton ||
            !skeleton.HasAnimation(DeathIdleAnimation))
        {
            return;
        }

        skeleton.GetAnimationState().SetAnimation(DeathIdleAnimation, true);
        // Replacing the current state means later completions report die_idle rather than die, so
        // they stop at the Id check above.
        PatchNecrobinderDeathIdle.CurrentStateField?.SetValue(
            __instance,
            new AnimState(DeathIdleAnimation, true));
    }
}
