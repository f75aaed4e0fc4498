// Stand-in for Godot's 2D and UI nodes: they keep their properties; nothing is drawn.
namespace Godot;

/// <summary>
/// Assigned properties are only stored; no layout, drawing or rendering follows from them.
/// </summary>
public class CanvasItem : Node
{
    public bool Visible { get; set; } = true;

    public Color Modulate { get; set; } = new(1f, 1f, 1f, 1f);

    public Color SelfModulate { get; set; } = new(1f, 1f, 1f, 1f);

    public Material? Material { get; set; }
}

public class Node2D : CanvasItem
{
    public Vector2 Position { get; set; }

    public Vector2 Scale { get; set; } = Vector2.One;
}

public class Control : CanvasItem
{
    public enum MouseFilterEnum
    {
        Stop,
        Ignore
    }

    public Vector2 Position { get; set; }

    public Vector2 Size { get; set; }

    public Vector2 Scale { get; set; } = Vector2.One;

    public MouseFilterEnum MouseFilter { get; set; }
}

public class TextureRect : Control
{
    public enum ExpandModeEnum
    {
        KeepSize,
        IgnoreSize
    }

    public enum StretchModeEnum
    {
        Scale
    }

    public Texture2D? Texture { get; set; }

    public ExpandModeEnum ExpandMode { get; set; }

    public StretchModeEnum StretchMode { get; set; }
}

public class Viewport : Node
{
    private readonly ViewportTexture _texture = new();

    public bool TransparentBg { get; set; }

    public bool Disable3D { get; set; }

    public bool HandleInputLocally { get; set; }

    /// <summary>
    /// The RID is made from the hash code and names no rendering-server resource, unlike Godot's.
    /// </summary>
    public Rid GetViewportRid() => new((ulong)GetHashCode());

    public ViewportTexture GetTexture() => _texture;
}

public class SubViewport : Viewport
{
    public enum UpdateMode
    {
        WhenVisible,
        Always
    }

    public Vector2I Size { get; set; }

    public UpdateMode RenderTargetUpdateMode { get; set; } = UpdateMode.WhenVisible;
}

public class Window : Viewport
{
    private Vector2I _size;

    public event System.Action? SizeChanged;

    public Vector2I Size
    {
        get => _size;
        set
        {
            _size = value;
            SizeChanged?.Invoke();
        }
    }
}
