// Stand-in for Godot's math and print types (Vector2, Vector2I, Color, Rid, Mathf, GD).
using System;
using System.Globalization;

namespace Godot;

/// <summary>
/// Each type carries only a few of Godot's members, formatted with the invariant culture.
/// </summary>
public record struct Vector2(float X, float Y)
{
    public static readonly Vector2 Zero = new(0f, 0f);
    public static readonly Vector2 One = new(1f, 1f);

    public static Vector2 operator *(Vector2 vector, float scale) => new(vector.X * scale, vector.Y * scale);

    public override readonly string ToString() => string.Create(CultureInfo.InvariantCulture, $"({X}, {Y})");
}

public record struct Vector2I(int X, int Y)
{
    public override readonly string ToString() => $"({X}, {Y})";
}

public record struct Color(float R, float G, float B, float A)
{
    public override readonly string ToString() => string.Create(CultureInfo.InvariantCulture, $"({R}, {G}, {B}, {A})");
}

public readonly record struct Rid(ulong Id);

public static class Mathf
{
    public static float Remap(float value, float inFrom, float inTo, float outFrom, float outTo)
    {
        return outFrom + (value - inFrom) / (inTo - inFrom) * (outTo - outFrom);
    }

    public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
}

public static class GD
{
    public static void Print(string what) => Console.WriteLine(what);

    public static void PrintErr(string what) => Console.Error.WriteLine(what);
}
