// Stand-in for Unity's Input System package, written for this project.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace UnityEngine.InputSystem
{
    /// <summary>The host's driver: controls are pressed, released and the mouse moved from here.</summary>
    public static class InputSystem
    {
        internal static readonly HashSet<string> pressed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        internal static readonly List<InputAction> live = new List<InputAction>();
        internal static readonly List<InputActionRebindingExtensions.RebindingOperation> rebinds = new List<InputActionRebindingExtensions.RebindingOperation>();
        internal static Vector2 mouseDelta;

        /// <summary>Presses a control: a path such as "&lt;Keyboard&gt;/e", or a short name ("e", "space", "leftButton").</summary>
        public static void Press(string path)
        {
            path = Normalize(path);
            if (!pressed.Add(path)) return;
            foreach (var op in rebinds.ToArray()) op.Complete(path);
            Changed();
        }

        public static void Release(string path)
        {
            if (pressed.Remove(Normalize(path))) Changed();
        }

        /// <summary>Adds to the delta that &lt;Mouse&gt;/delta reads until the end of the next frame.</summary>
        public static void MoveMouse(Vector2 delta)
        {
            mouseDelta += delta;
            Changed();
        }

        internal static void EngineReset()
        {
            pressed.Clear();
            live.Clear();
            rebinds.Clear();
            mouseDelta = Vector2.zero;
        }

        internal static void EngineFrameEnd()
        {
            if (mouseDelta == Vector2.zero) return;
            mouseDelta = Vector2.zero;
            Changed();
        }

        static void Changed()
        {
            foreach (var action in live.ToArray()) action.Refresh();
        }

        static string Normalize(string p) => p.StartsWith("<") ? p
            : (p.ToLowerInvariant() is "leftbutton" or "rightbutton" ? "<Mouse>/" : "<Keyboard>/") + char.ToLowerInvariant(p[0]) + p.Substring(1);
    }

    public class InputBinding
    {
        public string name, path, overridePath;
        public bool isComposite, isPartOfComposite;
        public string effectivePath => string.IsNullOrEmpty(overridePath) ? path : overridePath;
    }

    public class InputAction
    {
        public struct CallbackContext
        {
            internal CallbackContext(bool performed) { this.performed = performed; }
            public bool performed { get; }
        }

        public struct CompositeSyntax
        {
            readonly InputAction action;
            internal CompositeSyntax(InputAction action) { this.action = action; }
            /// <summary>Adds a part ("Up", "Down", "Left", "Right") bound to a control path.</summary>
            public CompositeSyntax With(string name, string binding)
            {
                action.list.Add(new InputBinding { name = name.ToLowerInvariant(), path = binding, isPartOfComposite = true });
                return this;
            }
        }

        readonly List<InputBinding> list = new List<InputBinding>();
        Vector2 last;

        public InputAction(string name, string binding)
        {
            this.name = name;
            if (binding != null) AddBinding(binding);
        }

        public string name { get; }
        public InputActionMap actionMap { get; internal set; }
        public IReadOnlyList<InputBinding> bindings => list;
        public bool enabled => InputSystem.live.Contains(this);
        /// <summary>
        /// This stub raises only performed and canceled; the Input System's actions also have a
        /// started event and phases, which do not exist here.
        /// </summary>
        public event Action<CallbackContext> performed, canceled;

        public InputAction AddBinding(string path)
        {
            list.Add(new InputBinding { path = path });
            return this;
        }

        /// <summary>Only "2DVector" composites: the parts added with With make up=+y, down=-y, left=-x, right=+x.</summary>
        public CompositeSyntax AddCompositeBinding(string composite)
        {
            list.Add(new InputBinding { name = composite, path = composite, isComposite = true });
            return new CompositeSyntax(this);
        }

        /// <summary>A control already held when enabling raises nothing until it changes.</summary>
        public void Enable()
        {
            if (enabled) return;
            InputSystem.live.Add(this);
            last = Value();
        }

        /// <summary>An action in progress is canceled.</summary>
        public void Disable()
        {
            if (!InputSystem.live.Remove(this) || last == Vector2.zero) return;
            last = Vector2.zero;
            canceled?.Invoke(new CallbackContext(false));
        }

        /// <summary>Vector2, or float (1 while a button is held, else 0); default while disabled.</summary>
        public T ReadValue<T>() where T : struct
        {
            Vector2 v = Value();
            // A float read of a Vector2 action gives its length in this stub, where the Input
            // System throws for a mismatched value type.
            return (T)(typeof(T) == typeof(Vector2) ? v : (object)v.magnitude);
        }

        /// <summary>
        /// For a composite, this stub joins the parts in binding order, so Move shows "W/S/A/D",
        /// where the Input System formats a 2D vector composite as up/left/down/right, "W/A/S/D".
        /// </summary>
        public string GetBindingDisplayString() => list.Count > 0 && list[0].isComposite
            ? string.Join("/", list.Where(b => b.isPartOfComposite).Select(b => DisplayName(b.effectivePath)))
            : GetBindingDisplayString(0);

        public string GetBindingDisplayString(int bindingIndex) => DisplayName(list[bindingIndex].effectivePath);

        /// <summary>"&lt;Keyboard&gt;/leftCtrl" gives "Left Control", "&lt;Mouse&gt;/leftButton" "Left Button", "&lt;Keyboard&gt;/e" "E".</summary>
        static string DisplayName(string path)
        {
            string control = Regex.Replace(path.Substring(path.IndexOf('/') + 1), "^(left|right|middle)(?=.)", "$1 ", RegexOptions.IgnoreCase);
            control = Regex.Replace(control, "(?<=[a-z])(?=[A-Z])", " ");
            return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(control).Replace("Ctrl", "Control");
        }

        Vector2 Value()
        {
            if (!enabled) return Vector2.zero;
            if (list.Any(b => b.isComposite))
            {
                var v = new Vector2(Part("right") - Part("left"), Part("up") - Part("down"));
                return v.magnitude > 1 ? v.normalized : v;
            }
            if (list.Any(b => string.Equals(b.effectivePath, "<Mouse>/delta", StringComparison.OrdinalIgnoreCase))) return InputSystem.mouseDelta;
            return new Vector2(list.Any(b => InputSystem.pressed.Contains(b.effectivePath)) ? 1 : 0, 0);
        }

        float Part(string part) => list.Any(b => b.isPartOfComposite && b.name == part && InputSystem.pressed.Contains(b.effectivePath)) ? 1 : 0;

        /// <summary>A new value: performed; back to zero: canceled.</summary>
        internal void Refresh()
        {
            Vector2 old = last, now = Value();
            last = now;
            if (now == old) return;
            if (now == Vector2.zero) { canceled?.Invoke(new CallbackContext(false)); return; }
            performed?.Invoke(new CallbackContext(true));
        }
    }

    public class InputActionMap
    {
        public InputActionMap(string name) { this.name = name; }

        public string name { get; }
        public List<InputAction> actions { get; } = new List<InputAction>();

        public InputAction AddAction(string name, string binding = null)
        {
            var action = new InputAction(name, binding) { actionMap = this };
            actions.Add(action);
            return action;
        }

        public void Enable() => actions.ForEach(a => a.Enable());
        public void Disable() => actions.ForEach(a => a.Disable());
    }

    /// <summary>A set of action maps, with binding overrides saved as {"bindings":[{"action":"Map/Action","index":i,"path":p}]}.</summary>
    public class InputActionAsset
    {
        /// <summary>
        /// Each entry names its binding by its index in the action; the Input System's own override
        /// JSON identifies bindings by their id and also stores interactions and processors, so the
        /// two formats differ.
        /// </summary>
        internal class Entry { public string action; public int index; public string path; }
        internal class Overrides { public List<Entry> bindings = new List<Entry>(); }

        public List<InputActionMap> actionMaps { get; } = new List<InputActionMap>();

        public InputActionMap AddActionMap(string name)
        {
            var map = new InputActionMap(name);
            actionMaps.Add(map);
            return map;
        }

        /// <summary>Finds an action by "Map/Action".</summary>
        public InputAction FindAction(string path) => Actions().FirstOrDefault(a => a.actionMap.name + "/" + a.name == path);

        public void Enable() => actionMaps.ForEach(m => m.Enable());
        public void Disable() => actionMaps.ForEach(m => m.Disable());

        public string SaveBindingOverridesAsJson() => JsonConvert.SerializeObject(new Overrides
        {
            bindings = Actions().SelectMany(a => a.bindings.Select((b, i) => new Entry { action = a.actionMap.name + "/" + a.name, index = i, path = b.overridePath }))
                .Where(e => !string.IsNullOrEmpty(e.path)).ToList()
        });

        /// <summary>Replaces the overrides with those in the JSON; an empty string removes them all.</summary>
        public void LoadBindingOverridesFromJson(string json)
        {
            foreach (var binding in Actions().SelectMany(a => a.bindings)) binding.overridePath = null;
            if (string.IsNullOrEmpty(json)) return;
            foreach (var e in JsonConvert.DeserializeObject<Overrides>(json).bindings)
            {
                var action = FindAction(e.action);
                if (action != null && e.index >= 0 && e.index < action.bindings.Count) action.bindings[e.index].overridePath = e.path;
            }
        }

        IEnumerable<InputAction> Actions() => actionMaps.SelectMany(m => m.actions);
    }

    public static class InputActionRebindingExtensions
    {
        /// <summary>Rebinds one binding of the action to the next control pressed; bindingIndex is 0 for a single-binding action.</summary>
        public static RebindingOperation PerformInteractiveRebinding(this InputAction action, int bindingIndex = 0) => new RebindingOperation(action, bindingIndex);

        /// <summary>While started, the next InputSystem.Press becomes the binding's override, then OnComplete runs.</summary>
        public class RebindingOperation : IDisposable
        {
            readonly InputAction action;
            readonly int bindingIndex;
            Action<RebindingOperation> onComplete;

            internal RebindingOperation(InputAction action, int bindingIndex) { this.action = action; this.bindingIndex = bindingIndex; }

            /// <summary>Kept for the calls; the stand-in completes at the first press.</summary>
            public RebindingOperation OnMatchWaitForAnother(float seconds) => this;

            public RebindingOperation OnComplete(Action<RebindingOperation> callback)
            {
                onComplete = callback;
                return this;
            }

            public RebindingOperation Start()
            {
                if (!InputSystem.rebinds.Contains(this)) InputSystem.rebinds.Add(this);
                return this;
            }

            public void Cancel() => InputSystem.rebinds.Remove(this);
            public void Dispose() => Cancel();

            internal void Complete(string path)
            {
                Cancel();
                action.bindings[bindingIndex].overridePath = path;
                onComplete?.Invoke(this);
            }
        }
    }
}
