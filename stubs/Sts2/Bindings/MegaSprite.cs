// Stand-in for the game's binding to spine-godot: it reaches the sprite's skeleton by the engine's names.
using System;
using Godot;

namespace MegaCrit.Sts2.Core.Bindings.MegaSpine;

public class MegaSprite
{
    private readonly Variant _node;

    public MegaSprite(Variant node)
    {
        _node = node;
    }

    public bool HasAnimation(string name)
    {
        GodotObject? data = _node.As<GodotObject>().Call("get_skeleton").As<GodotObject>()?.Call("get_data").As<GodotObject>();
        return data != null && data.Call("find_animation", name).VariantType != Variant.Type.Nil;
    }

    public MegaAnimationState GetAnimationState()
    {
        Variant state = _node.As<GodotObject>().Call("get_animation_state");
        if (state.VariantType == Variant.Type.Nil)
        {
            throw new InvalidOperationException("The spine sprite has no skeleton");
        }

        return new MegaAnimationState(state);
    }
}

public class MegaAnimationState
{
    private readonly Variant _state;

    public MegaAnimationState(Variant state)
    {
        _state = state;
    }

    public void SetAnimation(string name, bool loop = false, int trackId = 0)
    {
        _state.As<GodotObject>().Call("set_animation", name, loop, trackId);
    }
}
