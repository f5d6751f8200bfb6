// Stand-in for Unity's Input System package (not the Input System): actions read from .inputactions JSON, driven by queued input.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum InputActionType
    {
        Value,
        Button,
        PassThrough
    }

    public enum InputActionPhase
    {
        Disabled,
        Waiting,
        Started,
        Performed,
        Canceled
    }

    public struct InputBinding
    {
        public string id { get; set; }
        public string name { get; set; }
        public string path { get; set; }
        public string action { get; set; }
        public string groups { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }
    }

    public static class InputSystem
    {
        private static readonly List<(string path, bool perform, object value)> _queue = new List<(string, bool, object)>();
        private static bool _hooked;

        public static void QueuePerform(string mapSlashAction, object value = null) => Queue(mapSlashAction, true, value);

        public static void QueueCancel(string mapSlashAction) => Queue(mapSlashAction, false, null);

        private static void Queue(string path, bool perform, object value)
        {
            if (!_hooked)
            {
                _hooked = true;
                EngineLoop.BeforeUpdate += Flush;
            }
            _queue.Add((path, perform, value));
        }

        private static void Flush()
        {
            var queued = _queue.ToArray();
            _queue.Clear();
            foreach (var (path, perform, value) in queued)
            {
                var actions = InputActionAsset.Live.Where(a => a != null).Select(a => a.FindAction(path)).Where(a => a != null).ToList();
                if (actions.Count == 0)
                {
                    Debug.LogWarning($"Input: no action {path}");
                }
                foreach (var action in actions.Where(a => a.enabled))
                {
                    if (perform)
                    {
                        action.Perform(value);
                    }
                    else
                    {
                        action.Cancel();
                    }
                }
            }
        }
    }

    public class InputActionAsset : ScriptableObject
    {
        internal static readonly List<InputActionAsset> Live = new List<InputActionAsset>();
        private InputActionMap[] _maps = Array.Empty<InputActionMap>();

        public ReadOnlyArray<InputActionMap> actionMaps => _maps;

        public static InputActionAsset FromJson(string json)
        {
            var asset = CreateInstance<InputActionAsset>();
            using var document = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            var root = document.RootElement;
            asset.name = Str(root, "name");
            asset._maps = Arr(root, "maps").Select(m => new InputActionMap(asset, m)).ToArray();
            Live.Add(asset);
            return asset;
        }

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            var map = _maps.FirstOrDefault(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase) || m.id.ToString() == nameOrId);
            return map ?? (throwIfNotFound ? throw new ArgumentException($"Cannot find action map '{nameOrId}' in '{name}'") : null);
        }

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            int slash = actionNameOrId.IndexOf('/');
            var action = slash < 0
                ? _maps.Select(m => m.FindAction(actionNameOrId)).FirstOrDefault(a => a != null)
                : FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1));
            return action ?? (throwIfNotFound ? throw new ArgumentException($"No action '{actionNameOrId}' in '{name}'") : null);
        }

        public void Enable()
        {
            foreach (var map in _maps)
            {
                map.Enable();
            }
        }

        public void Disable()
        {
            foreach (var map in _maps)
            {
                map.Disable();
            }
        }

        internal static string Str(JsonElement e, string key) =>
            e.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : "";

        internal static IEnumerable<JsonElement> Arr(JsonElement e, string key) =>
            e.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.Array ? v.EnumerateArray().ToArray() : Array.Empty<JsonElement>();
    }

    public sealed class InputActionMap
    {
        private readonly InputAction[] _actions;

        internal InputActionMap(InputActionAsset asset, JsonElement json)
        {
            this.asset = asset;
            name = InputActionAsset.Str(json, "name");
            id = Guid.TryParse(InputActionAsset.Str(json, "id"), out var guid) ? guid : Guid.NewGuid();
            _actions = InputActionAsset.Arr(json, "actions").Select(a => new InputAction(this, a)).ToArray();
            bindings = InputActionAsset.Arr(json, "bindings").Select(b => new InputBinding
            {
                id = InputActionAsset.Str(b, "id"), name = InputActionAsset.Str(b, "name"), path = InputActionAsset.Str(b, "path"),
                action = InputActionAsset.Str(b, "action"), groups = InputActionAsset.Str(b, "groups"),
                isComposite = b.TryGetProperty("isComposite", out var c) && c.ValueKind == JsonValueKind.True,
                isPartOfComposite = b.TryGetProperty("isPartOfComposite", out var p) && p.ValueKind == JsonValueKind.True
            }).ToArray();
        }

        public string name { get; }
        public Guid id { get; }
        public InputActionAsset asset { get; }
        public ReadOnlyArray<InputAction> actions => _actions;
        public ReadOnlyArray<InputBinding> bindings { get; }
        public bool enabled => _actions.Any(a => a.enabled);

        public InputAction FindAction(string nameOrId, bool throwIfNotFound = false)
        {
            var action = _actions.FirstOrDefault(a => string.Equals(a.name, nameOrId, StringComparison.OrdinalIgnoreCase) || a.id.ToString() == nameOrId);
            return action ?? (throwIfNotFound ? throw new ArgumentException($"No action '{nameOrId}' in map '{name}'") : null);
        }

        public void Enable()
        {
            foreach (var action in _actions)
            {
                action.Enable();
            }
        }

        public void Disable()
        {
            foreach (var action in _actions)
            {
                action.Disable();
            }
        }
    }

    public sealed class InputAction
    {
        private object _value;

        internal InputAction(InputActionMap map, JsonElement json)
        {
            actionMap = map;
            name = InputActionAsset.Str(json, "name");
            id = Guid.TryParse(InputActionAsset.Str(json, "id"), out var guid) ? guid : Guid.NewGuid();
            type = Enum.TryParse(InputActionAsset.Str(json, "type"), true, out InputActionType t) ? t : InputActionType.Value;
            expectedControlType = InputActionAsset.Str(json, "expectedControlType");
        }

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public string name { get; }
        public Guid id { get; }
        public InputActionType type { get; }
        public string expectedControlType { get; }
        public InputActionMap actionMap { get; }
        public InputActionPhase phase { get; private set; } = InputActionPhase.Disabled;
        public bool enabled => phase != InputActionPhase.Disabled;

        public void Enable()
        {
            if (!enabled)
            {
                phase = InputActionPhase.Waiting;
            }
        }

        public void Disable()
        {
            if (phase is InputActionPhase.Started or InputActionPhase.Performed)
            {
                Cancel();
            }
            phase = InputActionPhase.Disabled;
        }

        public TValue ReadValue<TValue>() => CallbackContext.Cast<TValue>(_value);

        internal void Perform(object value)
        {
            _value = value;
            if (phase == InputActionPhase.Waiting)
            {
                Fire(started, InputActionPhase.Started);
            }
            Fire(performed, InputActionPhase.Performed);
        }

        internal void Cancel()
        {
            _value = null;
            Fire(canceled, InputActionPhase.Canceled);
            if (enabled)
            {
                phase = InputActionPhase.Waiting;
            }
        }

        private void Fire(Action<CallbackContext> handlers, InputActionPhase newPhase)
        {
            phase = newPhase;
            var context = new CallbackContext(this, newPhase, _value);
            foreach (var handler in handlers?.GetInvocationList().Cast<Action<CallbackContext>>() ?? Enumerable.Empty<Action<CallbackContext>>())
            {
                try
                {
                    handler(context);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        public readonly struct CallbackContext
        {
            private readonly object _value;

            internal CallbackContext(InputAction action, InputActionPhase phase, object value)
            {
                this.action = action;
                this.phase = phase;
                _value = value;
            }

            public InputAction action { get; }
            public InputActionPhase phase { get; }
            public bool started => phase == InputActionPhase.Started;
            public bool performed => phase == InputActionPhase.Performed;
            public bool canceled => phase == InputActionPhase.Canceled;

            public TValue ReadValue<TValue>() => Cast<TValue>(_value);

            internal static TValue Cast<TValue>(object value) => value switch
            {
                null => default,
                TValue v => v,
                _ => (TValue)Convert.ChangeType(value, typeof(TValue))
            };
        }
    }
}
