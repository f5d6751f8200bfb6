// Stand-in for Unity's UnityEngine (not Unity): attributes, Debug, Cursor, LayerMask, KeyCode and AsyncOperation.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public sealed class SerializeField : Attribute
{
}

public sealed class HeaderAttribute : Attribute
{
    /// <summary>
    /// The header text is discarded, while Unity's HeaderAttribute keeps it in a public header
    /// field.
    /// </summary>
    public HeaderAttribute(string header)
    {
    }
}

public sealed class TooltipAttribute : Attribute
{
    /// <summary>
    /// The tooltip text is discarded, while Unity's TooltipAttribute keeps it in a public tooltip
    /// field.
    /// </summary>
    public TooltipAttribute(string tooltip)
    {
    }
}

public sealed class ColorUsageAttribute : Attribute
{
    public ColorUsageAttribute(bool showAlpha, bool hdr = false)
    {
    }
}

public sealed class CreateAssetMenuAttribute : Attribute
{
    public string fileName { get; set; }
    public string menuName { get; set; }
}

public enum RuntimeInitializeLoadType
{
    AfterSceneLoad,
    BeforeSceneLoad,
    SubsystemRegistration = 4
}

public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
{
    public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType = RuntimeInitializeLoadType.AfterSceneLoad)
        => this.loadType = loadType;

    public RuntimeInitializeLoadType loadType { get; }
}

public static class Debug
{
    private static void Write(string prefix, object message)
    {
        Console.Out.WriteLine(prefix + (message?.ToString() ?? "Null").Replace("\r\n", "\n").Replace("\n", " | "));
    }

    public static void Log(object message) => Write("", message);

    public static void LogWarning(object message) => Write("Warning: ", message);

    public static void LogError(object message) => Write("Error: ", message);

    public static void LogException(Exception exception)
    {
        var frame = exception.StackTrace?.Split('\n').FirstOrDefault()?.Trim();
        Write("Exception: ", $"{exception.GetType().FullName}: {exception.Message}" + (frame == null ? "" : $" ({frame})"));
    }

    public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f, bool depthTest = true)
    {
    }
}

public enum CursorLockMode
{
    None,
    Locked,
    Confined
}

public static class Cursor
{
    public static CursorLockMode lockState { get; set; }
}

public struct LayerMask
{
    private static readonly List<string> _names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

    private int _value;

    public static implicit operator int(LayerMask mask) => mask._value;

    public static implicit operator LayerMask(int value) => new LayerMask { _value = value };

    /// <summary>
    /// An unknown name is appended and gets a new index in this stub, so GetMask also sets a bit
    /// for it, while Unity returns -1.
    /// </summary>
    public static int NameToLayer(string layerName)
    {
        if (!_names.Contains(layerName)) _names.Add(layerName);
        return _names.IndexOf(layerName);
    }

    public static string LayerToName(int layer) => _names[layer];

    public static int GetMask(params string[] layerNames) => layerNames.Aggregate(0, (mask, name) => mask | (1 << NameToLayer(name)));
}

public enum KeyCode
{
    None = 0
}

public class AsyncOperation
{
    public event Action<AsyncOperation> completed;

    public bool isDone { get; private set; }

    internal void Complete()
    {
        isDone = true;
        completed?.Invoke(this);
    }
}
