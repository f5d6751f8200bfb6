// Stand-in for Unity's UnityEngine (not Unity): attributes, Debug, Cursor, LayerMask, KeyCode, Application and AsyncOperation.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public sealed class SerializeField : Attribute
{
}

public abstract class PropertyAttribute : Attribute
{
}

public class HeaderAttribute : PropertyAttribute
{
    public readonly string header;

    public HeaderAttribute(string header) => this.header = header;
}

public class TooltipAttribute : PropertyAttribute
{
    public readonly string tooltip;

    public TooltipAttribute(string tooltip) => this.tooltip = tooltip;
}

public sealed class ColorUsageAttribute : PropertyAttribute
{
    public readonly bool showAlpha;
    public readonly bool hdr;

    public ColorUsageAttribute(bool showAlpha, bool hdr = false) => (this.showAlpha, this.hdr) = (showAlpha, hdr);
}

public sealed class CreateAssetMenuAttribute : Attribute
{
    public string fileName { get; set; }
    public string menuName { get; set; }
}

public sealed class DisallowMultipleComponent : Attribute
{
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class RequireComponent : Attribute
{
    public readonly Type[] types;

    public RequireComponent(Type requiredComponent, Type requiredComponent2 = null, Type requiredComponent3 = null)
        => types = new[] { requiredComponent, requiredComponent2, requiredComponent3 };
}

public enum RuntimeInitializeLoadType
{
    AfterSceneLoad,
    BeforeSceneLoad,
    AfterAssembliesLoaded,
    BeforeSplashScreen,
    SubsystemRegistration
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
        var text = (message?.ToString() ?? "Null").Replace("\r\n", "\n").Replace("\n", " | ");
        Console.Out.WriteLine(prefix + text);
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

    public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f, bool depthTest = true)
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
    private static readonly List<string> _names = new List<string>
    {
        "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI"
    };

    private int m_Mask;

    public int value
    {
        get => m_Mask;
        set => m_Mask = value;
    }

    public static implicit operator int(LayerMask mask) => mask.m_Mask;

    public static implicit operator LayerMask(int value) => new LayerMask { m_Mask = value };

    public static int NameToLayer(string layerName)
    {
        if (string.IsNullOrEmpty(layerName)) return -1;
        int index = _names.IndexOf(layerName);
        if (index < 0 && _names.Count < 32)
        {
            _names.Add(layerName);
            index = _names.Count - 1;
        }
        return index;
    }

    public static string LayerToName(int layer) => layer >= 0 && layer < _names.Count ? _names[layer] ?? "" : "";

    public static int GetMask(params string[] layerNames)
    {
        return layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (mask, l) => mask | (1 << l));
    }
}

public enum KeyCode
{
    None = 0,
    Return = 13,
    Escape = 27,
    Space = 32,
    Mouse0 = 323
}

public static class Application
{
    public static bool isPlaying => true;
}

public class AsyncOperation
{
    private Action<AsyncOperation> _completed;

    public bool isDone { get; private set; }
    public float progress => isDone ? 1f : 0f;
    public bool allowSceneActivation { get; set; } = true;

    public event Action<AsyncOperation> completed
    {
        add
        {
            if (isDone) value?.Invoke(this);
            else _completed += value;
        }
        remove => _completed -= value;
    }

    internal void Complete()
    {
        isDone = true;
        var callbacks = _completed;
        _completed = null;
        callbacks?.Invoke(this);
    }
}
