// Stand-in for the game's creature animation state machine, which plays its states on a spine sprite.
using System.Collections.Generic;
using MegaCrit.Sts2.Core.Bindings.MegaSpine;

namespace MegaCrit.Sts2.Core.Animation;

public class AnimState
{
    private readonly Dictionary<string, List<AnimBranch>> _branchedStates = [];

    public AnimState(string id, bool isLooping = false)
    {
        Id = id;
        IsLooping = isLooping;
    }

    public string Id { get; }

    public bool IsLooping { get; }

    public AnimState? NextState { get; set; }

    public void AddBranch(string trigger, AnimState state)
    {
        if (!_branchedStates.TryGetValue(trigger, out List<AnimBranch>? branches))
        {
            _branchedStates[trigger] = branches = [];
        }

        branches.Add(new AnimBranch { state = state });
    }

    public AnimState? CallTrigger(string trigger)
    {
        return _branchedStates.TryGetValue(trigger, out List<AnimBranch>? branches) && branches.Count > 0 ? branches[0].state : null;
    }

    private struct AnimBranch
    {
        public AnimState state;
    }
}

public class CreatureAnimator
{
    private readonly AnimState _anyState = new("AnyState");
    private readonly MegaSprite _spineController;
    private AnimState _currentState;

    public CreatureAnimator(AnimState initial, MegaSprite spineController)
    {
        _spineController = spineController;
        _currentState = initial;
        Play(initial);
    }

    public void AddAnyState(string trigger, AnimState state) => _anyState.AddBranch(trigger, state);

    public void SetTrigger(string trigger)
    {
        AnimState? state = _anyState.CallTrigger(trigger) ?? _currentState.CallTrigger(trigger);
        if (state != null) Play(state);
    }

    public void OnAnimationCompleted()
    {
        if (_currentState.NextState != null) Play(_currentState.NextState);
    }

    private void Play(AnimState state)
    {
        _currentState = state;
        _spineController.GetAnimationState().SetAnimation(state.Id, state.IsLooping);
    }
}
