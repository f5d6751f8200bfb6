// Stand-in for Unity's Input System package (not the Input System): actions read from .inputactions JSON, driven by queued input.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Imitates Input System actions: assets are parsed from JSON, and actions change only when
    /// input queued by QueuePerform or QueueCancel is flushed before each engine update; the phase
    /// enum lacks the package's Started.
    /// </summary>
    public enum InputActionPhase { Disabled, Waiting, Performed, Canceled }

    public static class InputSystem
    {
        private static readonly List<(string path, bool perform, object value)> _queue = new();

        static InputSystem() => EngineLoop.BeforeUpdate += Flush;

        public static void QueuePerform(string mapSlashAction, object value = null) => _queue.Add((mapSlashAction, true, value));

        public static void QueueCancel(string mapSlashAction) => _queue.Add((mapSlashAction, false, null));

        private static void Flush()
        {
            var queued = _queue.ToArray();
            _queue.Clear();
            foreach (var (path, perform, value) in queued)
            {
                var actions = InputActionAsset.Live.Where(a => a != null).Select(a => a.FindAction(path)).Where(a => a != null).ToList();
                if (actions.Count == 0)
                    Debug.LogWarning($"Input: no action {path}");
                foreach (var action in actions.Where(a => a.enabled))
                {
                    if (perform)
                        action.Perform(value);
                    else
                        action.Cancel();
                }
            }
        }
    }

    public class InputActionAsset : ScriptableObject
    {
        internal static readonly List<InputActionAsset> Live = new();
        private InputActionMap[] _maps = Array.Empty<InputActionMap>();

        public ReadOnlyArray<InputActionMap> actionMaps => _maps;

        public static InputActionAsset FromJson(string json)
        {
            var asset = CreateInstance<InputActionAsset>();
            using var document = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            asset.name = Str(document.RootElement, "name");
            // Only map and action names are read; bindings, ids and control schemes in the JSON
            // are ignored, unlike the package.
            asset._maps = Arr(document.RootElement, "maps").Select(m => new InputActionMap(m)).ToArray();
            Live.Add(asset);
            return asset;
        }

        /// <summary>
        /// Matches names only, ignoring case; the package also accepts action ids.
        /// </summary>
        public InputAction FindAction(string actionNameOrId)
        {
            int slash = actionNameOrId.IndexOf('/');
            return slash < 0
                ? _maps.Select(m => m.FindAction(actionNameOrId)).FirstOrDefault(a => a != null)
                : _maps.FirstOrDefault(m => Is(m.name, actionNameOrId[..slash]))?.FindAction(actionNameOrId[(slash + 1)..]);
        }

        internal static bool Is(string name, string other) => string.Equals(name, other, StringComparison.OrdinalIgnoreCase);

        internal static string Str(JsonElement e, string key) => e.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : "";

        internal static IEnumerable<JsonElement> Arr(JsonElement e, string key) =>
            e.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.Array ? v.EnumerateArray().ToArray() : Array.Empty<JsonElement>();
    }

    public sealed class InputActionMap
    {
        private readonly InputAction[] _actions;

        internal InputActionMap(JsonElement json)
        {
            name = InputActionAsset.Str(json, "name");
            _actions = InputActionAsset.Arr(json, "actions").Select(a => new InputAction(InputActionAsset.Str(a, "name"))).ToArray();
        }

        public string name { get; }
        public ReadOnlyArray<InputAction> actions => _actions;

        public InputAction FindAction(string nameOrId) => _actions.FirstOrDefault(a => InputActionAsset.Is(a.name, nameOrId));

        public void Enable()
        {
            foreach (var action in _actions)
                action.Enable();
        }

        public void Disable()
        {
            foreach (var action in _actions)
                action.Disable();
        }
    }

    public sealed class InputAction
    {
        private object _value;

        internal InputAction(string name)
        {
            this.name = name;
        }

        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public string name { get; }
        public InputActionPhase phase { get; private set; } = InputActionPhase.Disabled;
        public bool enabled => phase != InputActionPhase.Disabled;

        public void Enable()
        {
            if (!enabled)
                phase = InputActionPhase.Waiting;
        }

        public void Disable()
        {
            if (phase == InputActionPhase.Performed)
                Cancel();
            phase = InputActionPhase.Disabled;
        }

        internal void Perform(object value)
        {
            _value = value;
            Fire(performed, InputActionPhase.Performed);
        }

        internal void Cancel()
        {
            _value = null;
            Fire(canceled, InputActionPhase.Canceled);
            if (enabled)
                phase = InputActionPhase.Waiting;
        }

        private void Fire(Action<CallbackContext> handlers, InputActionPhase newPhase)
        {
            phase = newPhase;
            var context = new CallbackContext(_value);
            foreach (Action<CallbackContext> handler in handlers?.GetInvocationList() ?? Array.Empty<Delegate>())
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

            internal CallbackContext(object value)
            {
                _value = value;
            }

            /// <summary>
            /// Converts the queued value with Convert.ChangeType; the package reads the bound
            /// control and throws when the type does not match.
            /// </summary>
            public TValue ReadValue<TValue>() => _value switch
            {
                null => default,
                TValue v => v,
                _ => (TValue)Convert.ChangeType(_value, typeof(TValue))
            };
        }
    }
}
