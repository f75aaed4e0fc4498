// Stand-in for Godot's Animation, AnimationLibrary and AnimationPlayer: animations are kept, not played.
using System.Collections.Generic;

namespace Godot;

/// <summary>
/// Keys are stored per track but never evaluated, and nothing here plays an autoplay animation.
/// </summary>
public class Animation : Resource
{
    public enum LoopModeEnum
    {
        None,
        Linear
    }

    public enum TrackType
    {
        Value
    }

    private readonly List<(string Path, SortedList<double, Variant> Keys)> _tracks = [];

    public float Length { get; set; } = 1f;

    public LoopModeEnum LoopMode { get; set; }

    public int AddTrack(TrackType type)
    {
        _tracks.Add((string.Empty, new SortedList<double, Variant>()));
        return _tracks.Count - 1;
    }

    public void TrackSetPath(int trackIdx, string path) => _tracks[trackIdx] = _tracks[trackIdx] with { Path = path };

    public string TrackGetPath(int trackIdx) => _tracks[trackIdx].Path;

    public int GetTrackCount() => _tracks.Count;

    public void TrackInsertKey(int trackIdx, double time, Variant key) => _tracks[trackIdx].Keys[time] = key;
}

public class AnimationLibrary : Resource
{
    private readonly Dictionary<string, Animation> _animations = [];

    public void AddAnimation(string name, Animation animation) => _animations[name] = animation;

    /// <summary>
    /// An unknown name throws KeyNotFoundException here; Godot logs an error and returns null.
    /// </summary>
    public Animation GetAnimation(string name) => _animations[name];
}

public class AnimationPlayer : Node
{
    private readonly Dictionary<string, AnimationLibrary> _libraries = [];

    public string AssignedAnimation { get; set; } = string.Empty;

    public string Autoplay { get; set; } = string.Empty;

    public void AddAnimationLibrary(string name, AnimationLibrary library) => _libraries[name] = library;

    public AnimationLibrary GetAnimationLibrary(string name) => _libraries[name];
}
