// Stand-in for Godot's GodotObject: Call, Set and Get reach the object's C# members by their engine (snake_case) names.
using System;
using System.Linq;
using System.Reflection;

namespace Godot;

/// <summary>
/// A name with no matching member throws here, whereas Godot's Call, Set and Get do not throw.
/// </summary>
public class GodotObject
{
    internal bool Freed;

    public static bool IsInstanceValid(GodotObject? instance) => instance != null && !instance.Freed;

    public Variant Call(string method, params Variant[] args)
    {
        string name = ToPascalCase(method);
        MethodInfo target = GetType().GetMethods()
            .FirstOrDefault(m => m.Name == name && m.GetParameters().Length >= args.Length)
            ?? throw new MissingMethodException(GetType().Name, method);
        object?[] values = target.GetParameters()
            .Select((p, i) => i < args.Length ? Variant.ConvertTo(args[i], p.ParameterType) : p.DefaultValue)
            .ToArray();
        return new Variant(target.Invoke(this, values));
    }

    public void Set(string property, Variant value)
    {
        PropertyInfo target = GetProperty(property);
        target.SetValue(this, Variant.ConvertTo(value, target.PropertyType));
    }

    public Variant Get(string property) => new(GetProperty(property).GetValue(this));

    private PropertyInfo GetProperty(string property)
    {
        return GetType().GetProperty(ToPascalCase(property)) ?? throw new MissingMemberException(GetType().Name, property);
    }

    private static string ToPascalCase(string name)
    {
        return string.Concat(name.Split('_').Select(part => part.Length == 0 ? part : char.ToUpperInvariant(part[0]) + part[1..]));
    }
}
