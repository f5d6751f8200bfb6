// Stand-in for Unity's UnityEngine (not Unity): the asset files under Assets/ (JSON assets, prefabs, scenes; other files as TextAsset).
using System;
using System.Collections.Generic;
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
    private static string _indexedRoot;

    public static bool Exists(string address) => FileOf(address) != null;

    public static IReadOnlyList<string> AddressesWithLabel(string label)
    {
        var prefix = label.Trim('/') + "/";
        return Files().Keys.Where(a => a.StartsWith(prefix, StringComparison.Ordinal)).OrderBy(a => a, StringComparer.Ordinal).ToList();
    }

    public static Type FindType(string name) => TypeIndex.Find(name);

    public static Object Load(string address)
    {
        Files();
        if (_cache.TryGetValue(address, out var cached) && !cached._destroyed) return cached;
        var file = FileOf(address) ?? throw new FileNotFoundException($"No asset at address '{address}' under '{Root}'.");
        var assetName = address.Substring(address.LastIndexOf('/') + 1);
        if (!file.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
            return _cache[address] = new TextAsset(File.ReadAllBytes(file)) { name = assetName };
        using var doc = Parse(file);
        var json = doc.RootElement;
        var typeName = TypeName(json, address);
        var builder = new TreeBuilder(address);
        try
        {
            if (typeName == "Scene")
                throw new InvalidOperationException($"'{address}' is a scene: load it with SceneManager.LoadSceneAsync.");
            if (typeName == "GameObject")
            {
                var go = builder.BuildNode(json, null, "", assetName);
                _cache[address] = go;
                builder.Finish();
                return go;
            }
            var type = FindType(typeName);
            if (type == null || !typeof(Object).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type))
                throw new InvalidDataException($"Asset '{address}': type '{typeName}' is not a known asset type (UnityEngine.Object, not a Component).");
            var asset = (Object)Activator.CreateInstance(type, true);
            asset.name = assetName;
            _cache[address] = asset;
            if (json.TryGetProperty("fields", out var fields)) builder.SetFields(asset, fields, address);
            if (asset is ScriptableObject)
            {
                Lifecycle.Send(asset, Message.Awake);
                Lifecycle.Send(asset, Message.OnEnable);
            }
            return asset;
        }
        catch
        {
            _cache.Remove(address);
            throw;
        }
    }

    internal static void BuildScene(string address, SceneData scene)
    {
        var file = FileOf(address) ?? throw new FileNotFoundException($"No scene at address '{address}' under '{Root}'.");
        using var doc = Parse(file);
        var json = doc.RootElement;
        if (TypeName(json, address) != "Scene")
            throw new InvalidDataException($"Asset '{address}' is not a scene (\"type\": \"Scene\").");
        var builder = new TreeBuilder(address);
        var roots = json.TryGetProperty("objects", out var objects)
            ? objects.EnumerateArray().Select(o => builder.BuildNode(o, null, "", "GameObject")).ToList()
            : new List<GameObject>();
        builder.Finish();
        roots.ForEach(r => r.MoveToScene(scene));
        roots.ForEach(Lifecycle.ActivateTree);
    }

    private static JsonDocument Parse(string file)
    {
        var options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
        return JsonDocument.Parse(File.ReadAllBytes(file), options);
    }

    private static string TypeName(JsonElement json, string where)
    {
        if (json.ValueKind != JsonValueKind.Object) throw new InvalidDataException($"'{where}': a JSON asset must be an object.");
        return json.TryGetProperty("type", out var t) ? t.GetString() : "GameObject";
    }

    private static Dictionary<string, string> Files()
    {
        if (_files != null && _indexedRoot == Root) return _files;
        if (_indexedRoot != Root) _cache.Clear();
        _indexedRoot = Root;
        _files = new Dictionary<string, string>(StringComparer.Ordinal);
        if (Directory.Exists(Root))
        {
            foreach (var file in Directory.EnumerateFiles(Root, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
            {
                var ext = Path.GetExtension(file).ToLowerInvariant();
                if (ext == ".cs" || ext == ".meta") continue;
                var relative = Path.GetRelativePath(Root, file).Replace('\\', '/');
                var address = ext.Length == 0 ? relative : relative.Substring(0, relative.Length - ext.Length);
                if (!_files.ContainsKey(address) || ext == ".json") _files[address] = file;
            }
        }
        return _files;
    }

    private static string FileOf(string address)
    {
        if (address == null) return null;
        if (Files().TryGetValue(address, out var file) && File.Exists(file)) return file;
        _files = null;
        return Files().TryGetValue(address, out file) ? file : null;
    }
}

internal sealed class TreeBuilder
{
    private readonly string _address;
    private readonly Dictionary<string, GameObject> _paths = new Dictionary<string, GameObject>();
    private readonly List<(object target, JsonElement fields, string where)> _pending = new List<(object, JsonElement, string)>();

    internal TreeBuilder(string address)
    {
        _address = address;
    }

    internal GameObject BuildNode(JsonElement node, Transform parent, string parentPath, string defaultName)
    {
        var type = node.TryGetProperty("type", out var t) ? t.GetString() : "GameObject";
        if (type != "GameObject")
            throw new InvalidDataException($"'{_address}': object node of type '{type}', expected \"GameObject\".");
        var name = node.TryGetProperty("name", out var n) ? n.GetString() : defaultName;
        var rect = node.TryGetProperty("rect", out var r) && r.GetBoolean();
        var go = new GameObject(name, rect, null);
        var path = parentPath + "/" + name;
        _paths.TryAdd(path, go);
        if (parent != null) go.transform.Link(parent);
        if (node.TryGetProperty("layer", out var layer))
            go.layer = layer.ValueKind == JsonValueKind.Number ? layer.GetInt32() : LayerMask.NameToLayer(layer.GetString());
        if (node.TryGetProperty("tag", out var tag)) go.tag = tag.GetString();
        if (node.TryGetProperty("active", out var active) && !active.GetBoolean()) go.SetActive(false);
        var tr = go.transform;
        if (node.TryGetProperty("position", out var p)) tr.localPosition = (Vector3)Convert(p, typeof(Vector3), path);
        if (node.TryGetProperty("rotation", out var q)) tr.localRotation = (Quaternion)Convert(q, typeof(Quaternion), path);
        if (node.TryGetProperty("scale", out var s)) tr.localScale = (Vector3)Convert(s, typeof(Vector3), path);
        if (node.TryGetProperty("components", out var components))
            foreach (var entry in components.EnumerateArray()) AddComponent(go, entry, path);
        if (node.TryGetProperty("children", out var children))
            foreach (var child in children.EnumerateArray()) BuildNode(child, tr, path, "GameObject");
        return go;
    }

    private void AddComponent(GameObject go, JsonElement entry, string path)
    {
        var typeName = entry.GetProperty("type").GetString();
        var type = AssetStore.FindType(typeName);
        if (type == null || !typeof(Component).IsAssignableFrom(type))
            throw new InvalidDataException($"'{_address}' {path}: unknown component type '{typeName}'.");
        Component c = type.IsInstanceOfType(go.transform) ? go.transform : null;
        if (c == null)
        {
            c = (Component)Activator.CreateInstance(type, true);
            go.AttachComponent(c);
        }
        if (entry.TryGetProperty("enabled", out var enabled))
        {
            if (c is Behaviour b) b._behaviourEnabled = enabled.GetBoolean();
            else type.GetProperty("enabled")?.SetValue(c, enabled.GetBoolean());
        }
        if (entry.TryGetProperty("fields", out var fields)) _pending.Add((c, fields, $"{path} {type.Name}"));
    }

    internal void Finish()
    {
        foreach (var (target, fields, where) in _pending) SetFields(target, fields, where);
    }

    internal void SetFields(object target, JsonElement fields, string where)
    {
        var type = target.GetType();
        foreach (var prop in fields.EnumerateObject())
        {
            var at = $"'{_address}' {where}.{prop.Name}";
            var field = FindField(type, prop.Name);
            if (field != null)
            {
                field.SetValue(target, Convert(prop.Value, field.FieldType, at));
                continue;
            }
            var property = type.GetProperty(prop.Name, BindingFlags.Instance | BindingFlags.Public);
            if (property?.SetMethod == null || !property.SetMethod.IsPublic || property.GetIndexParameters().Length > 0)
                throw new InvalidDataException($"{at}: {type.FullName} has no serialized field '{prop.Name}'.");
            property.SetValue(target, Convert(prop.Value, property.PropertyType, at));
        }
    }

    private static FieldInfo FindField(Type type, string name)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (var t = type; t != null && t != typeof(object); t = t.BaseType)
        {
            var f = t.GetField(name, flags) ?? t.GetField($"<{name}>k__BackingField", flags);
            if (f != null && Cloner.IsSerialized(f)) return f;
        }
        return null;
    }

    private object Convert(JsonElement e, Type t, string at)
    {
        t = Nullable.GetUnderlyingType(t) ?? t;
        if (e.ValueKind == JsonValueKind.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
        if (t == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
        if (t == typeof(bool)) return e.GetBoolean();
        if (t.IsEnum)
            return e.ValueKind == JsonValueKind.Number ? Enum.ToObject(t, e.GetInt64()) : Enum.Parse(t, e.GetString(), true);
        if (t == typeof(float) || t == typeof(double)) return System.Convert.ChangeType(e.GetDouble(), t);
        if (t.IsPrimitive || t == typeof(decimal)) return System.Convert.ChangeType(e.GetDecimal(), t);
        if (e.ValueKind == JsonValueKind.Array && ConvertVector(e, t) is { } vector) return vector;
        if (t == typeof(LayerMask))
        {
            return e.ValueKind == JsonValueKind.Number ? new LayerMask { value = e.GetInt32() }
                : new LayerMask { value = LayerMask.GetMask(e.ValueKind == JsonValueKind.String
                    ? new[] { e.GetString() } : e.EnumerateArray().Select(x => x.GetString()).ToArray()) };
        }
        if (typeof(Object).IsAssignableFrom(t)) return Reference(e.GetString(), t, at);
        if (e.ValueKind == JsonValueKind.String && t.GetConstructor(new[] { typeof(string) }) is { } ctor)
            return ctor.Invoke(new object[] { e.GetString() });
        if (t.IsArray && e.ValueKind == JsonValueKind.Array)
        {
            var items = e.EnumerateArray().ToList();
            var array = Array.CreateInstance(t.GetElementType(), items.Count);
            for (int i = 0; i < items.Count; i++) array.SetValue(Convert(items[i], t.GetElementType(), $"{at}[{i}]"), i);
            return array;
        }
        if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && e.ValueKind == JsonValueKind.Array)
        {
            var list = (System.Collections.IList)Activator.CreateInstance(t);
            int i = 0;
            foreach (var item in e.EnumerateArray()) list.Add(Convert(item, t.GetGenericArguments()[0], $"{at}[{i++}]"));
            return list;
        }
        if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>) && e.ValueKind == JsonValueKind.Object)
        {
            var args = t.GetGenericArguments();
            var dict = (System.Collections.IDictionary)Activator.CreateInstance(t);
            foreach (var prop in e.EnumerateObject())
            {
                var key = args[0] == typeof(string) ? prop.Name
                    : args[0].IsEnum ? Enum.Parse(args[0], prop.Name, true)
                    : System.Convert.ChangeType(prop.Name, args[0], System.Globalization.CultureInfo.InvariantCulture);
                dict[key] = Convert(prop.Value, args[1], $"{at}[{prop.Name}]");
            }
            return dict;
        }
        if (e.ValueKind == JsonValueKind.Object && !t.IsAbstract && !t.IsInterface)
        {
            var instance = t.IsValueType ? Activator.CreateInstance(t) : Cloner.CreateObject(t);
            SetFields(instance, e, at.Substring(at.IndexOf(' ') + 1));
            return instance;
        }
        throw new InvalidDataException($"{at}: cannot read JSON {e.ValueKind} as {t.FullName}.");
    }

    private static object ConvertVector(JsonElement e, Type t)
    {
        var f = e.EnumerateArray().Select(x => x.ValueKind == JsonValueKind.Number ? x.GetSingle() : float.NaN).ToArray();
        float At(int i, float fallback) => i < f.Length ? f[i] : fallback;
        if (t == typeof(Vector2)) return new Vector2(At(0, 0), At(1, 0));
        if (t == typeof(Vector3)) return new Vector3(At(0, 0), At(1, 0), At(2, 0));
        if (t == typeof(Vector4)) return new Vector4(At(0, 0), At(1, 0), At(2, 0), At(3, 0));
        if (t == typeof(Quaternion))
            return f.Length == 4 ? new Quaternion(f[0], f[1], f[2], f[3]) : Quaternion.Euler(At(0, 0), At(1, 0), At(2, 0));
        if (t == typeof(Color)) return new Color(At(0, 0), At(1, 0), At(2, 0), At(3, 1));
        return null;
    }

    private Object Reference(string value, Type t, string at)
    {
        if (string.IsNullOrEmpty(value)) return null;
        Object found;
        if (value.StartsWith("/"))
        {
            if (!_paths.TryGetValue(value.TrimEnd('/'), out var go))
                throw new InvalidDataException($"{at}: no object at path '{value}' in '{_address}'.");
            found = go;
        }
        else found = AssetStore.Load(value);
        if (t.IsInstanceOfType(found)) return found;
        if (found is GameObject g && typeof(Component).IsAssignableFrom(t) && g.GetComponent(t) is { } c) return c;
        throw new InvalidDataException($"{at}: '{value}' is not a {t.FullName}.");
    }
}

internal static class TypeIndex
{
    private static readonly Dictionary<string, Type> _byName = new Dictionary<string, Type>();
    private static List<Type> _types;
    private static int _assemblyCount = -1;

    internal static List<Type> Types()
    {
        if (_assemblyCount < 0)
        {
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
        }
        var assemblies = AppDomain.CurrentDomain.GetAssemblies();
        if (assemblies.Length != _assemblyCount)
        {
            _assemblyCount = assemblies.Length;
            _byName.Clear();
            var stubs = typeof(Object).Assembly;
            _types = assemblies.Where(a => !a.IsDynamic && (a == stubs || a.GetReferencedAssemblies().Any(r => r.Name == stubs.GetName().Name)))
                .SelectMany(a =>
                {
                    try
                    {
                        return a.GetTypes();
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        return e.Types.Where(t => t != null).ToArray();
                    }
                }).ToList();
        }
        return _types;
    }

    internal static Type Find(string name)
    {
        var types = Types();
        if (_byName.TryGetValue(name, out var found)) return found;
        var matches = types.Where(t => t.FullName == name).Take(1).ToList();
        if (matches.Count == 0) matches = types.Where(t => t.Name == name).ToList();
        if (matches.Count > 1) throw new AmbiguousMatchException($"Type name '{name}' is ambiguous: {string.Join(", ", matches)}.");
        return _byName[name] = matches.FirstOrDefault();
    }
}
