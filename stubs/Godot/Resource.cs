// Stand-in for Godot's resources, the resource loader and the mounted packs: a pack is a folder holding its files.
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Godot;

public class Resource : GodotObject
{
    public string ResourcePath { get; private set; } = string.Empty;

    public void TakeOverPath(string path)
    {
        ResourcePath = path;
        ResourceLoader.Cache[path] = this;
    }
}

public class Texture2D : Resource
{
}

public class ViewportTexture : Texture2D
{
}

public class Shader : Resource
{
    public string Code { get; set; } = string.Empty;
}

public class Material : Resource
{
}

public class ShaderMaterial : Material
{
    private readonly Dictionary<string, Variant> _parameters = [];

    public Shader? Shader { get; set; }

    public void SetShaderParameter(string param, Variant value) => _parameters[param] = value;

    public Variant GetShaderParameter(string param) => _parameters.GetValueOrDefault(param);
}

public static class ProjectSettings
{
    internal static readonly List<string> Packs = [];

    public static bool LoadResourcePack(string pack)
    {
        if (!Directory.Exists(pack)) return false;
        Packs.Add(pack);
        return true;
    }
}

public static class ResourceLoader
{
    public enum CacheMode
    {
        Reuse
    }

    internal static readonly Dictionary<string, Resource> Cache = [];

    /// <summary>
    /// typeHint is ignored in this stub, unlike Godot, where it guides the choice of loader; a .png
    /// also gives an empty Texture2D with no image data, where Godot loads the imported texture.
    /// </summary>
    public static T? Load<T>(string path, string? typeHint = null, CacheMode cacheMode = CacheMode.Reuse) where T : class
    {
        if (Cache.TryGetValue(path, out Resource? cached)) return cached as T;

        string relative = path.Replace("res://", string.Empty);
        string? pack = ProjectSettings.Packs.Find(folder => File.Exists(Path.Combine(folder, relative)));
        if (pack == null)
        {
            GD.PrintErr($"ERROR: Resource file not found: {path}");
            return null;
        }

        string file = Path.Combine(pack, relative);
        Resource? resource = Path.GetExtension(file) switch
        {
            ".png" => new Texture2D(),
            ".gdshader" => new Shader { Code = File.ReadAllText(file) },
            ".tres" => CreateNamedType(File.ReadAllText(file)),
            _ => null
        };
        resource?.TakeOverPath(path);
        return resource as T;
    }

    // A .tres file names its resource type in its first line: [gd_resource type="..."].
    private static Resource? CreateNamedType(string text)
    {
        string type = Regex.Match(text, "type=\"(\\w+)\"").Groups[1].Value;
        return typeof(Resource).Assembly.GetType($"Godot.{type}") is { } resourceType
            ? (Resource?)System.Activator.CreateInstance(resourceType)
            : null;
    }
}

public static class RenderingServer
{
    public enum ViewportMsaa
    {
        Disabled,
        Msaa2X,
        Msaa4X,
        Msaa8X
    }

    // The renderer is not rebuilt: there is no viewport to set MSAA on.
    public static void ViewportSetMsaa2D(Rid viewport, ViewportMsaa msaa)
    {
    }
}
