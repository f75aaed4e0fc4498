// Stand-in for Godot's Node, SceneTree and Tween: an in-memory scene tree with no renderer behind it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Godot;

/// <summary>
/// Tweens here jump to their final value when a step's time is up instead of interpolating, and
/// TweenMethod calls its method once with the end value.
/// </summary>
public class Node : GodotObject
{
    private readonly List<Node> _children = [];
    private Node? _parent;
    private SceneTree? _tree;
    private bool _isReady;

    public Node()
    {
        Name = GetType().Name;
    }

    public string Name { get; set; }

    public virtual void _Ready()
    {
    }

    public Node GetChild(int idx) => _children[idx];

    public int GetChildCount() => _children.Count;

    public T? GetNodeOrNull<T>(string path) where T : class
    {
        Node? node = this;
        foreach (string segment in path.Split('/'))
        {
            // % matches the first descendant of that name, depth first, whether or not it is
            // marked unique, unlike Godot's scene-unique lookup.
            node = segment.StartsWith('%')
                ? node.FindDescendant(segment[1..])
                : node._children.Find(child => child.Name == segment);
            if (node == null) return null;
        }

        return node as T;
    }

    public void AddChild(Node node)
    {
        node._parent = this;
        _children.Add(node);
        if (_tree != null) node.EnterTree(_tree);
    }

    public void MoveChild(Node childNode, int toIndex)
    {
        _children.Remove(childNode);
        _children.Insert(toIndex, childNode);
    }

    public void QueueFree()
    {
        // Freed at once here; Godot's QueueFree waits for the end of the frame.
        Freed = true;
        _parent?._children.Remove(this);
        _parent = null;
    }

    public SceneTree? GetTree() => _tree;

    public Viewport? GetViewport() => _tree == null ? null : this as Viewport ?? _parent?.GetViewport();

    public bool IsInsideTree() => _tree != null;

    public Tween CreateTween() => GetTree()!.CreateTween();

    // Entering the tree readies the children before their parent, each node once.
    internal void EnterTree(SceneTree tree)
    {
        _tree = tree;
        foreach (Node child in _children.ToList()) child.EnterTree(tree);
        if (_isReady) return;
        _isReady = true;
        _Ready();
    }

    private Node? FindDescendant(string name)
    {
        foreach (Node child in _children)
        {
            if (child.Name == name) return child;
            if (child.FindDescendant(name) is { } found) return found;
        }

        return null;
    }
}

public class SceneTree : GodotObject
{
    private readonly List<Tween> _tweens = [];

    public SceneTree()
    {
        Root = new Window { Name = "root" };
        Root.EnterTree(this);
    }

    public Window Root { get; }

    public Tween CreateTween()
    {
        var tween = new Tween();
        _tweens.Add(tween);
        return tween;
    }

    // Not in the real API: stands for one engine frame of delta seconds and advances the tree's tweens.
    public void Process(double delta)
    {
        _tweens.RemoveAll(tween => !tween.Advance(delta));
    }
}

public class Tween : GodotObject
{
    private readonly Queue<(double Duration, Action Finish)> _steps = new();
    private double _elapsed;

    public void TweenProperty(GodotObject @object, string property, Variant finalVal, double duration)
    {
        _steps.Enqueue((duration, () => @object.Set(property, finalVal)));
    }

    public void TweenMethod(Callable method, Variant from, Variant to, double duration)
    {
        _steps.Enqueue((duration, () => method.Call(to)));
    }

    // Runs the steps whose duration has passed, one after another; false once none is left.
    internal bool Advance(double delta)
    {
        _elapsed += delta;
        while (_steps.Count > 0 && _elapsed >= _steps.Peek().Duration)
        {
            (double duration, Action finish) = _steps.Dequeue();
            _elapsed -= duration;
            finish();
        }

        return _steps.Count > 0;
    }
}
