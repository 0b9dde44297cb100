// The host: plays Unity's part and no more. It builds each machine's scenes (Scenes.cs), runs every
// machine's frames in turn on simulated time and passes the player's clicks, typing, drags and keys on.
// No game rule lives here. Program.cs reads its commands from standard input; tests call it from C#.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Card_Games.President;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example
{
    public class Host
    {
        public const int FramesPerLine = 5;
        private readonly Dictionary<string, Machine> _machines = new Dictionary<string, Machine>();
        private readonly Action<string> _output;

        /// <summary>The songs in the tables' music lists.</summary>
        public readonly List<string> Songs = new List<string>();

        public Host(Action<string> output)
        {
            _output = output;
            Machine.Reset();
            Scenes.Register(Songs);
        }

        public Machine this[string name] => _machines.TryGetValue(name, out var machine) ? machine : null;

        /// <summary>
        /// One command: open NAME, wait SECONDS, show NAME, NAME type OBJECT TEXT, NAME drag N X Y, NAME key KEY
        /// or NAME [OBJECT.]METHOD [ARG]. Every line runs a few frames after it.
        /// </summary>
        public void Execute(string line)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#"))
                return;
            try
            {
                if (words[0] == "open")
                    Open(words[1]);
                else if (words[0] == "wait")
                    Run(float.Parse(words[1], CultureInfo.InvariantCulture));
                else if (words[0] == "show")
                    _output(Show(words[1]));
                else if (this[words[0]] == null)
                    _output("No machine is named " + words[0]);
                else if (words[1] == "type")
                    Type(this[words[0]], words[2], Rest(line, 3));
                else if (words[1] == "drag")
                    Drag(this[words[0]], int.Parse(words[2]), Number(words[3]), Number(words[4]));
                else if (words[1] == "key")
                    this[words[0]].KeysDown.Add(Enum.Parse<KeyCode>(words[2]));
                else
                    Click(this[words[0]], words[1], Rest(line, 2));
            }
            catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException)
            {
                _output("Can't read '" + line + "': " + e.Message);
            }
            Frames(FramesPerLine);
        }

        private static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);

        private static string Rest(string line, int words)
        {
            var parts = line.Split(' ', words + 1, StringSplitOptions.RemoveEmptyEntries);
            return parts.Length > words ? parts[words] : null;
        }

        /// <summary>A new machine, showing the launcher.</summary>
        public Machine Open(string name)
        {
            if (this[name] != null)
                throw new ArgumentException(name + " is open already");
            var machine = new Machine(name, text => _output("[" + name + "] " + text));
            _machines[name] = machine;
            machine.Open(0);
            return machine;
        }

        /// <summary>Every machine's frame in turn; a machine that quit is taken out.</summary>
        public void Frames(int count)
        {
            for (var i = 0; i < count; i++)
            {
                Machine.Tick();
                foreach (var machine in _machines.Values.ToList())
                {
                    machine.RunFrame();
                    if (!machine.Closed)
                        continue;
                    _machines.Remove(machine.Name);
                    _output("[" + machine.Name + "] closed");
                }
            }
        }

        public void Run(float seconds) => Frames((int) Math.Ceiling(seconds / Machine.DeltaTime - 1e-3));

        /// <summary>
        /// Calls the method on every component of the scene that has it, as one button with several listeners
        /// does, or on the named object's only; the argument is converted to the parameter's type.
        /// </summary>
        public void Click(Machine machine, string target, string arg = null) => machine.Events.Enqueue(() =>
        {
            var dot = target.LastIndexOf('.');
            var objectName = dot < 0 ? null : target.Substring(0, dot);
            var name = target.Substring(dot + 1);
            if (!Clickable(machine, name, arg))
            {
                _output("[" + machine.Name + "] no button for " + target + " is on the screen");
                return;
            }
            var found = false;
            foreach (var component in machine.All<Component>())
            {
                if (!component.gameObject.activeInHierarchy || objectName != null && component.gameObject.name != objectName)
                    continue;
                var method = component.GetType().GetMethods().FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
                if (method == null)
                    continue;
                var parameters = method.GetParameters();
                var args = parameters.Select(p => Convert(arg, p.ParameterType)).ToArray();
                found = true;
                machine.Do(() => method.Invoke(component, args));
            }
            if (!found)
                _output("[" + machine.Name + "] nothing on the screen has " + target);
        });

        /// <summary>False when the scene has buttons for the method and none of them is shown and interactable.</summary>
        private static bool Clickable(Machine machine, string method, string arg)
        {
            if (!Scenes.Buttons.TryGetValue(method + " " + arg?.Trim().ToLowerInvariant(), out var places) && !Scenes.Buttons.TryGetValue(method, out places))
                return true;
            var buttons = machine.All<Transform>().Where(t => places.Contains(t.gameObject.name)).ToList();
            return buttons.Count == 0 || buttons.Any(t => t.gameObject.activeInHierarchy && (t.GetComponent<Selectable>()?.interactable ?? true));
        }

        private static object Convert(string arg, Type type)
        {
            if (type == typeof(string))
                return arg ?? "";
            if (type == typeof(PointerEventData))
                return new PointerEventData();
            if (type.IsEnum)
                return Enum.Parse(type, arg);
            return System.Convert.ChangeType(arg, type, CultureInfo.InvariantCulture);
        }

        public void Type(Machine machine, string objectName, string text) => machine.Events.Enqueue(() =>
        {
            var fields = machine.All<TMP_InputField>().Where(f => f.gameObject.name == objectName).ToList();
            if (fields.Count == 0)
                _output("[" + machine.Name + "] no input field is named " + objectName);
            foreach (var field in fields)
                field.text = text ?? "";
        });

        /// <summary>Drags the n-th card of the hand, from 1, to the screen point and drops it there.</summary>
        public void Drag(Machine machine, int n, float x, float y)
        {
            var hand = machine.All<InteractiveCardCanvas>().First().GetHandObject();
            var card = hand.GetChild(n - 1).GetComponent<InteractiveCard>();
            var data = new PointerEventData();
            machine.Events.Enqueue(() =>
            {
                machine.MousePosition = card.transform.position;
                card.OnBeginDrag(data);
                machine.MousePosition = new Vector3(x, y, 0);
                card.OnDrag(data);
                card.OnEndDrag(data);
            });
        }

        /// <summary>
        /// The active objects with their texts, sprites, and dimmed, hidden or disabled state; the hand's cards
        /// are numbered as drag counts them, and other identical objects side by side are counted.
        /// </summary>
        public string Show(string name)
        {
            var machine = this[name] ?? throw new ArgumentException("No machine is named " + name);
            return "== " + name + " (" + machine.SceneName + ")\n" + string.Join("\n", Describe(machine.Roots.Select(o => o.transform), 0)) + "\n";
        }

        private static IEnumerable<string> Describe(IEnumerable<Transform> siblings, int depth) => siblings
            .Select((t, i) => !t.gameObject.activeSelf ? null : string.Join("\n", Describe(Enumerable.Range(0, t.childCount).Select(t.GetChild), depth + 1)
                .Prepend(new string(' ', depth * 2) + (t.GetComponent<InteractiveCard>() ? i + 1 + ". " : "") + t.gameObject.name +
                         string.Concat(t.gameObject.GetComponents<Component>().Select(Detail)))))
            .Where(block => block != null)
            .GroupBy(block => block)
            .Select(same => same.Count() == 1 ? same.Key : same.Key + " x" + same.Count());

        private static string Detail(Component component)
        {
            switch (component)
            {
                case TMP_Text label:
                    return label.text == "" ? "" : " \"" + label.text.Replace("\n", " ") + "\"";
                case TMP_InputField field:
                    return " [" + field.text + "]";
                case Toggle toggle:
                    return toggle.isOn ? " (on)" : " (off)";
                case Selectable selectable:
                    return selectable.interactable ? "" : " (disabled)";
                case InteractiveCard card when card.IsInMiddle() || card.Untouchable:
                    return " (in the middle)";
                case Image image:
                    return (image.sprite ? " " + image.sprite.name : "") + Look(image) + (image.enabled ? "" : " (hidden)");
                case SpriteRenderer renderer:
                    return " " + (renderer.sprite ? renderer.sprite.name : "") + " at " + (Vector2) renderer.transform.position;
                default:
                    return "";
            }
        }

        private static string Look(Graphic graphic) => graphic.color.a == 0 ? " (transparent)" : graphic.color.r < 1 ? " (dimmed)" : "";
    }
}
