// Stand-in for Godot's Variant and Callable: a Variant is a box over a plain .NET object.
using System;

namespace Godot;

/// <summary>
/// A value keeps its .NET type, and a conversion Godot would perform beyond a primitive cast yields
/// null here, so As gives default.
/// </summary>
public readonly struct Variant
{
    public enum Type
    {
        Nil,
        Bool,
        Int,
        Float,
        String,
        Object
    }

    public Variant(object? obj)
    {
        Obj = obj;
    }

    public object? Obj { get; }

    public Type VariantType => Obj switch
    {
        null => Type.Nil,
        bool => Type.Bool,
        int => Type.Int,
        float or double => Type.Float,
        string => Type.String,
        _ => Type.Object
    };

    public T As<T>() => ConvertTo(Obj, typeof(T)) is T value ? value : default!;

    public int AsInt32() => As<int>();

    public override string ToString() => Obj?.ToString() ?? "<null>";

    // Engine-side conversion of a Variant's value to the type a method, property or callable takes.
    internal static object? ConvertTo(object? value, System.Type type)
    {
        if (type == typeof(Variant)) return value as Variant? ?? new Variant(value);
        if (value is Variant variant) value = variant.Obj;
        if (value == null || type.IsInstanceOfType(value)) return value;
        // Convert.ChangeType rounds a double to the nearest integer, so 2.7 becomes 3, where Godot
        // truncates to 2.
        if (value is IConvertible && type.IsPrimitive) return Convert.ChangeType(value, type);
        return null;
    }

    public static implicit operator Variant(bool value) => new(value);
    public static implicit operator Variant(int value) => new(value);
    public static implicit operator Variant(float value) => new(value);
    public static implicit operator Variant(double value) => new(value);
    public static implicit operator Variant(string? value) => new(value);
    public static implicit operator Variant(Vector2 value) => new(value);
    public static implicit operator Variant(Color value) => new(value);
    public static implicit operator Variant(GodotObject? value) => new(value);
    public static implicit operator Variant(Collections.Array? value) => new(value);
}

public readonly struct Callable
{
    private readonly Action<Variant> _action;

    private Callable(Action<Variant> action)
    {
        _action = action;
    }

    public static Callable From<T>(Action<T> action) => new(value => action(value.As<T>()));

    internal void Call(Variant argument) => _action(argument);
}
