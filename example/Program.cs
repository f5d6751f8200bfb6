// The host's part of the game (what Unity itself does): starts the stand-in engine on the boot scene
// and plays an input script, one command a line (see README.md).
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using TinyGoose.Tremble;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// Scene path passed to SceneManager.LoadBootScene by Start.
        /// </summary>
        public const string BootScene = "Scenes/Boot";

        /// <summary>
        /// Reads commands from the file named by the first argument, or from standard input when
        /// there is none, and runs them one at a time in order. Returns 0 only after the input
        /// ends, because an exception from any command leaves Main uncaught and stops the script.
        /// </summary>
        public static int Main(string[] args)
        {
            var input = args.Length > 0 ? File.OpenText(args[0]) : Console.In;
            // Has to come before the first command, since every command acts on the running engine
            // and the scenes the boot scene brings in.
            Start();
            string line;
            while ((line = input.ReadLine()) != null)
                Execute(line);
            return 0;
        }

        public static void Start()
        {
            EngineLoop.Initialize();
            SceneManager.LoadBootScene(BootScene);
        }

        public static void Execute(string line)
        {
            var hash = line.IndexOf('#');
            // Everything after a '#' is a comment, and runs of spaces count as one separator. For
            // example, "frames 3   # wait" becomes ["frames", "3"]. A blank or comment-only line
            // gives no words and is skipped.
            var words = (hash >= 0 ? line[..hash] : line).Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return;

            // The words after the command, joined by single spaces, so that "click Start  Game"
            // targets a button named "Start Game".
            var argument = string.Join(' ', words.Skip(1));
            switch (words[0])
            {
                case "frames":
                    // Needs an integer second word. Without one, the index or the parse throws and
                    // the script ends.
                    EngineLoop.RunFrames(int.Parse(words[1], CultureInfo.InvariantCulture));
                    break;
                case "perform":
                    // With at least four words, words 2 and 3 become a Vector2 value; "perform
                    // Move 0 1" sends (0, 1). With fewer words the action is performed with a null
                    // value.
                    object value = words.Length >= 4
                        ? new Vector2(float.Parse(words[2], CultureInfo.InvariantCulture), float.Parse(words[3], CultureInfo.InvariantCulture))
                        : null;
                    InputSystem.QueuePerform(words[1], value);
                    break;
                case "cancel":
                    InputSystem.QueueCancel(words[1]);
                    break;
                case "click":
                    // Takes the first Button whose name equals the whole argument and that is
                    // active, enabled and interactable. Hidden or disabled buttons of the same
                    // name are passed over, and if none matches the command throws.
                    var button = Object.FindObjectsByType<Button>().FirstOrDefault(b => b.name == argument && b.isActiveAndEnabled && b.IsInteractable())
                                 ?? throw new InvalidOperationException($"No active button named {argument}");
                    button.onClick.Invoke();
                    EngineLoop.Pump();
                    break;
                case "show":
                    Console.WriteLine(Show(argument));
                    break;
                case "import":
                    MapImporter.Import(argument);
                    break;
                default:
                    // An unknown command throws and so ends the whole script.
                    throw new InvalidOperationException($"Unknown command: {line}");
            }
        }

        /// <summary>
        /// Describes one object as text: its active state, layer, position and Euler rotation, then
        /// every TMP_Text and Image beneath it (inactive ones included), and finally each public
        /// field of its MonoBehaviours that points at another object's MonoBehaviour or at a
        /// collection holding MonoBehaviours. Returns "&lt;name&gt; not found" when no object
        /// matches.
        /// </summary>
        public static string Show(string name)
        {
            // Sorting descending on activeInHierarchy puts active objects first. The sort is
            // stable, so objects with the same state keep their instance-ID order. A name also
            // matches its "(Clone)" copy made by Instantiate.
            var target = AllObjects().OrderByDescending(g => g.activeInHierarchy)
                .FirstOrDefault(g => g.name == name || g.name == name + "(Clone)");
            if (target == null)
                return $"{name} not found";

            var t = target.transform;
            var text = $"{name} active={target.activeInHierarchy} layer={LayerMask.LayerToName(target.layer)} " +
                       $"pos={Format(t.position)} rot={Format(t.eulerAngles)}";
            foreach (var label in target.GetComponentsInChildren<TMP_Text>(true))
                text += $"\n  {label.name}: {label.text}";
            foreach (var image in target.GetComponentsInChildren<Image>(true))
                text += $"\n  {image.name} fill={image.fillAmount.ToString("0.00", CultureInfo.InvariantCulture)}";
            foreach (var component in target.GetComponents<MonoBehaviour>())
            foreach (var field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                // References to MonoBehaviours on the target object itself are left out.
                // Collection fields are listed only when they hold at least one MonoBehaviour, and
                // only those elements' names are printed. Strings are collections of chars, so
                // string fields never show up here.
                if (field.GetValue(component) is MonoBehaviour linked && linked.gameObject != target)
                    text += $"\n  {field.Name}: {linked.name}";
                else if (field.GetValue(component) is IEnumerable list && list.OfType<MonoBehaviour>().Any())
                    text += $"\n  {field.Name}: [{string.Join(", ", list.OfType<MonoBehaviour>().Select(m => m.name))}]";
            }
            return text;
        }

        /// <summary>
        /// Goes through Transform because every GameObject has one. Inactive objects are included
        /// so that Show can report them as inactive.
        /// </summary>
        private static GameObject[] AllObjects() =>
            Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.InstanceID)
                .Select(t => t.gameObject).ToArray();

        /// <summary>
        /// Two decimals in the invariant culture, so the output reads the same under any system
        /// locale.
        /// </summary>
        private static string Format(Vector3 v) =>
            string.Format(CultureInfo.InvariantCulture, "({0:0.00}, {1:0.00}, {2:0.00})", v.x, v.y, v.z);
    }
}
