// Stand-in for Unity's UnityEngine (not Unity): the asset files under Assets/ (JSON assets, prefabs, scenes; other files as TextAsset).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine.SceneManagement;

namespace UnityEngine;

public static class AssetStore
{
    public static string Root = Path.Combine(AppContext.BaseDirectory, "Assets");

    private static readonly Dictionary<string, Object> _cache = new Dictionary<string, Object>();
    private static Dictionary<string, string> _files;
    private static List<Type> _types;

    public static bool Exists(string address) => Files().ContainsKey(address);

    public static IReadOnlyList<string> AddressesWithLabel(string label)
    {
        return Files().Keys.Where(a => a.StartsWith(label + "/", StringComparison.Ordinal)).OrderBy(a => a, StringComparer.Ordinal).ToList();
    }

    public static Type FindType(string name) => Types().FirstOrDefault(t => t.FullName == name);

    public static Object Load(string address)
    {
        if (_cache.TryGetValue(address, out var cached)) return cached;
        var file = Files().TryGetValue(address, out var f) ? f : throw new FileNotFoundException($"No asset at address '{address}' under '{Root}'.");
        var assetName = address.Substring(address.LastIndexOf('/') + 1);
        if (!file.EndsWith(".json")) return _cache[address] = new TextAsset(File.ReadAllBytes(file)) { name = assetName };
        using var doc = JsonDocument.Parse(File.ReadAllBytes(file));
        var json = doc.RootElement;
        var builder = new TreeBuilder(address);
        var typeName = json.TryGetProperty("type", out var t) ? t.GetString() : "GameObject";
        if (typeName == "GameObject")
        {
            var go = builder.BuildNode(json, null, "");
            _cache[address] = go;
            builder.Finish();
            return go;
        }
        var asset = (Object)Activator.CreateInstance(FindType(typeName), true);
        asset.name = assetName;
        _cache[address] = asset;
        if (json.TryGetProperty("fields", out var fields)) builder.SetFields(asset, fields);
        (asset as ScriptableObject)?.Awaken();
        return asset;
    }

    internal static void BuildScene(string address, SceneData scene)
    {
        using var doc = JsonDocument.Parse(File.ReadAllBytes(Files()[address]));
        var builder = new TreeBuilder(address);
        var roots = doc.RootElement.GetProperty("objects").EnumerateArray().Select(o => builder.BuildNode(o, null, "")).ToList();
        builder.Finish();
        roots.ForEach(r => r.MoveToScene(scene));
        roots.ForEach(Lifecycle.ActivateTree);
    }

    private static Dictionary<string, string> Files()
    {
        return _files ??= Directory.EnumerateFiles(Root, "*", SearchOption.AllDirectories).ToDictionary(file =>
        {
            var relative = Path.GetRelativePath(Root, file).Replace('\\', '/');
            return relative.Substring(0, relative.Length - Path.GetExtension(file).Length);
        }, StringComparer.Ordinal);
    }

    // Every type of the stubs and of the assemblies that reference them (all *.dll beside the program are loaded first).
    internal static List<Type> Types()
    {
        if (_types != null) return _types;
        var loaded = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name).ToHashSet();
        foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
        {
            try
            {
                var name = AssemblyName.GetAssemblyName(file);
                if (!loaded.Contains(name.Name)) Assembly.Load(name);
            }
            catch (Exception)
            {
            }
        }
        var stubs = typeof(Object).Assembly;
        return _types = AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => !a.IsDynamic && (a == stubs || a.GetReferencedAssemblies().Any(r => r.Name == stubs.GetName().Name)))
            .SelectMany(a => a.GetTypes()).ToList();
    }
}

internal sealed class TreeBuilder
{
    private readonly string _address;
    private readonly Dictionary<string, GameObject> _paths = new Dictionary<string, GameObject>();
    private readonly List<(object target, JsonElement fields)> _pending = new List<(object, JsonElement)>();

    internal TreeBuilder(string address) => _address = address;

    internal GameObject BuildNode(JsonElement node, Transform parent, string parentPath)
    {
        var name = node.GetProperty("name").GetString();
        var go = new GameObject(name, node.TryGetProperty("rect", out var rect) && rect.GetBoolean());
        var path = parentPath + "/" + name;
        _paths.TryAdd(path, go);
        var tr = go.transform;
        if (parent != null) tr.Link(parent);
        if (node.TryGetProperty("layer", out var layer)) go.layer = LayerMask.NameToLayer(layer.GetString());
        if (node.TryGetProperty("active", out var active) && !active.GetBoolean()) go.SetActive(false);
        if (node.TryGetProperty("position", out var p)) tr.localPosition = (Vector3)Convert(p, typeof(Vector3));
        if (node.TryGetProperty("rotation", out var q)) tr.localRotation = (Quaternion)Convert(q, typeof(Quaternion));
        if (node.TryGetProperty("components", out var components))
        {
            foreach (var entry in components.EnumerateArray())
            {
                var c = (Component)Activator.CreateInstance(AssetStore.FindType(entry.GetProperty("type").GetString()), true);
                go.AttachComponent(c);
                if (entry.TryGetProperty("fields", out var fields)) _pending.Add((c, fields));
            }
        }
        if (node.TryGetProperty("children", out var children))
            foreach (var child in children.EnumerateArray()) BuildNode(child, tr, path);
        return go;
    }

    // Fields are set once the whole tree exists, so that "/Root/Child" references find their objects.
    internal void Finish()
    {
        foreach (var (target, fields) in _pending) SetFields(target, fields);
    }

    internal void SetFields(object target, JsonElement fields)
    {
        var type = target.GetType();
        foreach (var prop in fields.EnumerateObject())
        {
            if (FindField(type, prop.Name) is { } field)
            {
                field.SetValue(target, Convert(prop.Value, field.FieldType));
                continue;
            }
            // Unity's serializer fills only fields, but here a name with no serialized field falls
            // back to a public instance property, and a name matching neither throws.
            var property = type.GetProperty(prop.Name, BindingFlags.Instance | BindingFlags.Public)
                ?? throw new InvalidDataException($"'{_address}': {type.FullName} has no serialized field '{prop.Name}'.");
            property.SetValue(target, Convert(prop.Value, property.PropertyType));
        }
    }

    private static FieldInfo FindField(Type type, string name)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (var t = type; t != null; t = t.BaseType)
            if (t.GetField(name, flags) is { } f && Cloner.IsSerialized(f)) return f;
        return null;
    }

    private object Convert(JsonElement e, Type t)
    {
        if (t == typeof(string)) return e.GetString();
        if (t == typeof(bool)) return e.GetBoolean();
        if (t.IsEnum) return Enum.Parse(t, e.GetString());
        if (t.IsPrimitive) return System.Convert.ChangeType(e.GetDouble(), t);
        if (t == typeof(Vector3) || t == typeof(Quaternion))
        {
            var f = e.EnumerateArray().Select(x => x.GetSingle()).ToArray();
            return t == typeof(Vector3) ? new Vector3(f[0], f[1], f[2]) : Quaternion.Euler(f[0], f[1], f[2]);
        }
        if (typeof(Object).IsAssignableFrom(t)) return Reference(e.GetString(), t);
        if (e.ValueKind == JsonValueKind.String) return Activator.CreateInstance(t, e.GetString());
        if (t.IsArray)
        {
            var items = e.EnumerateArray().Select(x => Convert(x, t.GetElementType())).ToArray();
            var array = Array.CreateInstance(t.GetElementType(), items.Length);
            items.CopyTo(array, 0);
            return array;
        }
        var args = t.IsGenericType ? t.GetGenericArguments() : null;
        if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
        {
            var list = (IList)Activator.CreateInstance(t);
            foreach (var item in e.EnumerateArray()) list.Add(Convert(item, args[0]));
            return list;
        }
        // Unity does not serialize dictionaries, but here a JSON object fills one, with each
        // property name parsed as an enum name or converted to the key type in the invariant
        // culture.
        if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
        {
            var dict = (IDictionary)Activator.CreateInstance(t);
            foreach (var prop in e.EnumerateObject())
            {
                var key = args[0].IsEnum ? Enum.Parse(args[0], prop.Name) : System.Convert.ChangeType(prop.Name, args[0], CultureInfo.InvariantCulture);
                dict[key] = Convert(prop.Value, args[1]);
            }
            return dict;
        }
        var instance = Activator.CreateInstance(t, true);
        SetFields(instance, e);
        return instance;
    }

    // "/Root/Child" is an object of the same tree, anything else an asset address; a GameObject gives its component of type t.
    private Object Reference(string value, Type t)
    {
        var found = value.StartsWith("/") ? _paths[value] : AssetStore.Load(value);
        return t.IsInstanceOfType(found) ? found : ((GameObject)found).GetComponent(t);
    }
}
