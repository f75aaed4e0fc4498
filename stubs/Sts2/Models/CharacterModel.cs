// Stand-in for the game's CharacterModel: builds a character's combat visuals and its animator.
using Godot;
using MegaCrit.Sts2.Core.Animation;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;
using MegaCrit.Sts2.Core.Nodes.Combat;

namespace MegaCrit.Sts2.Core.Models;

public abstract class CharacterModel
{
    public NCreatureVisuals CreateVisuals()
    {
        var spineSprite = new SpineSprite { Name = "Visuals" };
        spineSprite.AddChild(new Node2D { Name = "HeadBoneNode" });
        var visuals = new NCreatureVisuals();
        visuals.AddChild(spineSprite);
        return visuals;
    }

    public virtual CreatureAnimator GenerateAnimator(MegaSprite controller)
    {
        var deathState = new AnimState("die") { NextState = new AnimState("die_idle") };
        var animator = new CreatureAnimator(new AnimState("idle_loop", true), controller);
        animator.AddAnyState("Dead", deathState);
        return animator;
    }
}
