// Stand-in for the engine build's spine-godot module. The game reaches it by name (Call, Set, Get).
// A skeleton data resource holds three lists that stand for the art's skeleton file.
using System.Collections.Generic;
using System.Linq;

namespace Godot;

/// <summary>
/// No bones, meshes or timelines exist here, so an animation that is set never advances or
/// completes.
/// </summary>
public class SpineSkeletonDataResource : Resource
{
    public List<string> AnimationNames { get; } = [];

    public List<string> SlotNames { get; } = [];

    public List<(int SlotIndex, string? Attachment)> SkinEntries { get; } = [];

    public string? FindAnimation(string name) => AnimationNames.Contains(name) ? name : null;
}

public class SpineSprite : Node2D
{
    private SpineSkeletonDataResource? _skeletonDataRes;
    private SpineSkeleton? _skeleton;
    private SpineAnimationState? _animationState;

    // Setting the data builds a new skeleton and animation state from it.
    public SpineSkeletonDataResource? SkeletonDataRes
    {
        get => _skeletonDataRes;
        set
        {
            _skeletonDataRes = value;
            _skeleton = value == null ? null : new SpineSkeleton(value);
            _animationState = value == null ? null : new SpineAnimationState();
        }
    }

    public SpineSkeleton? GetSkeleton() => _skeleton;

    public SpineAnimationState? GetAnimationState() => _animationState;
}

public class SpineSkeleton : GodotObject
{
    private readonly SpineSkeletonDataResource _data;
    private readonly SpineSkin _skin;
    private readonly Collections.Array _slots = [];

    public SpineSkeleton(SpineSkeletonDataResource data)
    {
        _data = data;
        _skin = new SpineSkin(data.SkinEntries);
        _slots.AddRange(data.SlotNames.Select(_ => (Variant)new SpineSlot()));
    }

    public SpineSkeletonDataResource GetData() => _data;

    public SpineSkin GetSkin() => _skin;

    public Collections.Array GetSlots() => _slots;
}

public class SpineSkin : GodotObject
{
    private readonly Collections.Array _attachments = [];

    public SpineSkin(IEnumerable<(int SlotIndex, string? Attachment)> entries)
    {
        _attachments.AddRange(entries.Select(entry => (Variant)new SpineSkinEntry(entry.SlotIndex, entry.Attachment)));
    }

    public Collections.Array GetAttachments() => _attachments;
}

public class SpineSkinEntry(int slotIndex, string? attachment) : GodotObject
{
    public int GetSlotIndex() => slotIndex;

    public string? GetAttachment() => attachment;
}

public class SpineSlot : GodotObject
{
    private string? _attachment;

    public void SetAttachment(string? attachment) => _attachment = attachment;

    public string? GetAttachment() => _attachment;
}

public class SpineAnimationState : GodotObject
{
    public string? CurrentAnimation { get; private set; }

    public bool Loop { get; private set; }

    /// <summary>
    /// trackId is ignored and nothing is returned; spine-godot keeps an animation per track and
    /// returns a track entry.
    /// </summary>
    public void SetAnimation(string animationName, bool loop, int trackId)
    {
        CurrentAnimation = animationName;
        Loop = loop;
    }
}
