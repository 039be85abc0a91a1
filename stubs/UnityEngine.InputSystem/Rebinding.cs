// Stand-in for Unity's Input System package's InputActionRebindingExtensions: binding display strings, binding
// overrides (apply, remove, save to and load from JSON) and interactive rebinding, which completes with the next key the
// host types (InputSystem.TypeKey).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace UnityEngine.InputSystem
{
    public static class InputActionRebindingExtensions
    {
        /// <summary>The display strings of the action's bindings (in that control scheme if given), joined with " | ";
        /// a composite's parts are joined with "/".</summary>
        public static string GetBindingDisplayString(this InputAction action, InputBinding.DisplayStringOptions options = default, string group = null) =>
            GetBindingDisplayString(action, group != null ? InputBinding.MaskByGroup(group) : default, options);

        public static string GetBindingDisplayString(this InputAction action, InputBinding bindingMask, InputBinding.DisplayStringOptions options = default)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            List<InputBinding> list = action.bindingList ?? new List<InputBinding>();
            var parts = new List<string>();
            for (int i = 0; i < list.Count; i++)
            {
                InputBinding binding = list[i];
                if (binding.isComposite)
                {
                    var pieces = new List<string>();
                    for (int j = i + 1; j < list.Count && list[j].isPartOfComposite; j++)
                        if (InputAction.Matches(bindingMask, list[j]))
                        {
                            string piece = list[j].ToDisplayString(options);
                            if (piece.Length > 0) pieces.Add(piece);
                        }
                    // The stub joins a composite's part names with "/" in the order the parts are
                    // listed, for every kind of composite; the package instead formats each
                    // composite with its own display format, such as a modifier and a button
                    // joined by "+".
                    if (pieces.Count > 0) parts.Add(string.Join("/", pieces));
                }
                else if (!binding.isPartOfComposite && InputAction.Matches(bindingMask, binding))
                {
                    string text = binding.ToDisplayString(options);
                    if (text.Length > 0) parts.Add(text);
                }
            }
            return string.Join(" | ", parts);
        }

        /// <summary>The override both masks and carries: every binding of the action matching its path, groups and
        /// name (all bindings when those are null) takes its overridePath and overrideInteractions. A default
        /// InputBinding therefore clears the overrides of all the action's bindings, as in the package.</summary>
        public static void ApplyBindingOverride(this InputAction action, InputBinding bindingOverride)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            List<InputBinding> list = action.bindingList;
            for (int i = 0; i < list.Count; i++)
            {
                if (!InputAction.Matches(bindingOverride, list[i])) continue;
                InputBinding b = list[i];
                b.overridePath = bindingOverride.overridePath;
                b.overrideInteractions = bindingOverride.overrideInteractions;
                list[i] = b;
            }
        }

        /// <summary>The binding at that index takes the override's overridePath and overrideInteractions.</summary>
        public static void ApplyBindingOverride(this InputAction action, int bindingIndex, InputBinding bindingOverride)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            List<InputBinding> list = action.bindingList;
            if (bindingIndex < 0 || bindingIndex >= list.Count)
                throw new ArgumentOutOfRangeException(nameof(bindingIndex), $"Binding index {bindingIndex} is out of range for action '{action}' with {list.Count} bindings");
            InputBinding b = list[bindingIndex];
            b.overridePath = bindingOverride.overridePath;
            b.overrideInteractions = bindingOverride.overrideInteractions;
            list[bindingIndex] = b;
        }

        public static void RemoveAllBindingOverrides(this InputAction action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            List<InputBinding> list = action.bindingList;
            for (int i = 0; i < list.Count; i++)
            {
                InputBinding b = list[i];
                b.overridePath = null;
                b.overrideInteractions = null;
                list[i] = b;
            }
        }

        /// <summary>The overrides of the asset as JSON: <c>{"bindings":[{"action":"Map/Action","index":0,
        /// "binding":"&lt;original path&gt;","path":"&lt;override&gt;","interactions":null}]}</c>.</summary>
        public static string SaveBindingOverridesAsJson(this InputActionAsset asset)
        {
            if (asset == null) throw new ArgumentNullException(nameof(asset));
            var saved = new OverrideList();
            foreach (InputAction action in asset)
                for (int i = 0; i < action.bindingList.Count; i++)
                {
                    InputBinding b = action.bindingList[i];
                    if (b.overridePath == null && b.overrideInteractions == null) continue;
                    // The stub identifies each saved override by the binding's index and original
                    // path, and it stores no processors. The package's JSON identifies the binding
                    // by its id and saves processor overrides too, so the two formats do not load
                    // into each other by binding.
                    saved.bindings.Add(new OverrideEntry
                    {
                        action = action.actionMap != null ? action.actionMap.name + "/" + action.name : action.name,
                        index = i,
                        binding = b.path,
                        path = b.overridePath,
                        interactions = b.overrideInteractions,
                    });
                }
            return JsonSerializer.Serialize(saved, JsonOptions);
        }

        /// <summary>Applies overrides saved by SaveBindingOverridesAsJson (from this asset or one with the same maps
        /// and actions). With removeExisting, all overrides are cleared first; an empty string then just clears.</summary>
        public static void LoadBindingOverridesFromJson(this InputActionAsset asset, string json, bool removeExisting = true)
        {
            if (asset == null) throw new ArgumentNullException(nameof(asset));
            if (removeExisting)
                foreach (InputAction action in asset)
                    action.RemoveAllBindingOverrides();
            if (string.IsNullOrWhiteSpace(json)) return;
            OverrideList loaded = JsonSerializer.Deserialize<OverrideList>(json, JsonOptions);
            if (loaded?.bindings == null) return;
            foreach (OverrideEntry entry in loaded.bindings)
            {
                if (entry?.action == null) continue;
                InputAction action = asset.FindAction(entry.action);
                if (action == null) continue;
                List<InputBinding> list = action.bindingList;
                int index = entry.index;
                // The saved index is used only if it is in range and that binding still has the
                // saved original path. Otherwise the first binding with that path is used, and an
                // entry without a path is skipped. For example, index 3 saved with path
                // "<Keyboard>/w" lands on index 1 if the bindings have been reordered so that
                // "<Keyboard>/w" is now at index 1.
                if (index < 0 || index >= list.Count || entry.binding != null && list[index].path != entry.binding)
                    index = entry.binding != null ? list.FindIndex(b => b.path == entry.binding) : -1;
                if (index < 0) continue;
                InputBinding binding = list[index];
                binding.overridePath = entry.path;
                binding.overrideInteractions = entry.interactions;
                list[index] = binding;
            }
        }

        /// <summary>An operation that, once started, waits for the host to type a key (InputSystem.TypeKey) and then
        /// overrides the action's bindings with it (only the given binding if bindingIndex is set).</summary>
        public static RebindingOperation PerformInteractiveRebinding(this InputAction action, int bindingIndex = -1)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            return new RebindingOperation(action, bindingIndex);
        }

        static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            IncludeFields = true,
            Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        };

        class OverrideList
        {
            public List<OverrideEntry> bindings = new List<OverrideEntry>();
        }

        class OverrideEntry
        {
            public string action;
            public int index;
            public string binding;
            public string path;
            public string interactions;
        }

        /// <summary>An interactive rebinding. Start registers it with InputSystem; the next typed control that no
        /// WithControlsExcluding path matches completes it (synchronously, inside InputSystem.TypeKey: the
        /// OnMatchWaitForAnother delay is kept but not waited for).</summary>
        public sealed class RebindingOperation : IDisposable
        {
            InputAction m_Action;
            readonly int m_BindingIndex;
            readonly List<string> m_Excluded = new List<string>();
            float m_WaitSeconds;
            Action<RebindingOperation> m_OnComplete;
            Action<RebindingOperation> m_OnCancel;
            bool m_Started, m_Completed, m_Canceled;

            internal RebindingOperation(InputAction action, int bindingIndex)
            {
                m_Action = action;
                m_BindingIndex = bindingIndex;
            }

            public InputAction action => m_Action;

            public RebindingOperation WithControlsExcluding(string path)
            {
                if (!string.IsNullOrEmpty(path)) m_Excluded.Add(path);
                return this;
            }

            public RebindingOperation OnMatchWaitForAnother(float seconds)
            {
                m_WaitSeconds = seconds;
                return this;
            }

            public RebindingOperation OnCancel(Action<RebindingOperation> callback)
            {
                m_OnCancel = callback;
                return this;
            }

            public RebindingOperation OnComplete(Action<RebindingOperation> callback)
            {
                m_OnComplete = callback;
                return this;
            }

            /// <summary>Starts waiting for a control. The action must be disabled, as in the package.</summary>
            public RebindingOperation Start()
            {
                if (m_Started && !m_Completed && !m_Canceled) return this;
                if (m_Action == null) throw new InvalidOperationException("Must specify an action to rebind");
                if (m_Action.enabled) throw new InvalidOperationException($"Cannot rebind action '{m_Action}' while it is enabled");
                m_Started = true;
                m_Completed = m_Canceled = false;
                if (!InputSystem.pendingRebinds.Contains(this)) InputSystem.pendingRebinds.Add(this);
                return this;
            }

            /// <summary>Stops waiting and calls OnCancel; nothing happens unless it is waiting.</summary>
            public void Cancel()
            {
                if (!m_Started || m_Completed || m_Canceled) return;
                m_Canceled = true;
                InputSystem.pendingRebinds.Remove(this);
                m_OnCancel?.Invoke(this);
            }

            public void Dispose()
            {
                InputSystem.pendingRebinds.Remove(this);
                m_OnComplete = null;
                m_OnCancel = null;
                m_Excluded.Clear();
                m_Started = false;
            }

            internal bool Excludes(string controlPath) => m_Excluded.Any(p => ControlPaths.MatchesPrefix(p, controlPath));

            /// <summary>The typed control matched: applies it as the override and calls OnComplete.</summary>
            internal void Complete(string controlPath)
            {
                if (!m_Started || m_Completed || m_Canceled) return;
                m_Completed = true;
                InputSystem.pendingRebinds.Remove(this);
                if (m_BindingIndex >= 0)
                    m_Action.ApplyBindingOverride(m_BindingIndex, new InputBinding { overridePath = controlPath });
                else
                    m_Action.ApplyBindingOverride(new InputBinding { overridePath = controlPath });
                m_OnComplete?.Invoke(this);
            }
        }
    }

    /// <summary>Control paths such as "&lt;Keyboard&gt;/space": normalising and prefix matching.</summary>
    internal static class ControlPaths
    {
        /// <summary>"&lt;Keyboard&gt;/k" stays; "/Keyboard/k" becomes "&lt;Keyboard&gt;/k"; a bare "k" is taken as a
        /// keyboard key.</summary>
        internal static string Normalize(string path)
        {
            if (string.IsNullOrEmpty(path)) return path;
            if (path.StartsWith("<")) return path;
            string[] segments = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (path.StartsWith("/") && segments.Length > 0)
                return "<" + segments[0] + ">/" + string.Join("/", segments.Skip(1));
            return "<Keyboard>/" + path;
        }

        /// <summary>(layout, control segments) of a path.</summary>
        internal static (string layout, string[] controls) Split(string path)
        {
            string[] segments = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (segments.Length == 0) return ("", Array.Empty<string>());
            return (segments[0].Trim('<', '>'), segments.Skip(1).ToArray());
        }

        /// <summary>Whether the pattern names the control's device (by layout, a base layout such as Pointer for the
        /// mouse, or device name) and its leading control names ('*' wildcards allowed): "Mouse", "&lt;Gamepad&gt;" and
        /// "&lt;Mouse&gt;/position" all match.</summary>
        internal static bool MatchesPrefix(string pattern, string controlPath)
        {
            var (patternLayout, patternControls) = Split(pattern);
            var (layout, controls) = Split(Normalize(controlPath));
            if (!LayoutMatches(patternLayout, layout)) return false;
            if (patternControls.Length > controls.Length) return false;
            for (int i = 0; i < patternControls.Length; i++)
                if (!Glob(patternControls[i], controls[i])) return false;
            return true;
        }

        static bool LayoutMatches(string pattern, string layout)
        {
            if (pattern == "*" || string.Equals(pattern, layout, StringComparison.OrdinalIgnoreCase)) return true;
            return string.Equals(pattern, "Pointer", StringComparison.OrdinalIgnoreCase) && string.Equals(layout, "Mouse", StringComparison.OrdinalIgnoreCase);
        }

        static bool Glob(string pattern, string value)
        {
            if (!pattern.Contains('*')) return string.Equals(pattern, value, StringComparison.OrdinalIgnoreCase);
            string regex = "^" + System.Text.RegularExpressions.Regex.Escape(pattern).Replace("\\*", ".*") + "$";
            return System.Text.RegularExpressions.Regex.IsMatch(value, regex, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }
    }

    /// <summary>Readable names of controls and interactions, for InputBinding.ToDisplayString.</summary>
    internal static class DisplayNames
    {
        static readonly Dictionary<string, string> ShortNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["leftButton"] = "LMB", ["rightButton"] = "RMB", ["middleButton"] = "MMB",
            ["buttonSouth"] = "A", ["buttonEast"] = "B", ["buttonWest"] = "X", ["buttonNorth"] = "Y",
            ["leftShoulder"] = "LB", ["rightShoulder"] = "RB", ["leftTrigger"] = "LT", ["rightTrigger"] = "RT",
            ["leftStick"] = "LS", ["rightStick"] = "RS", ["leftStickPress"] = "LSB", ["rightStickPress"] = "RSB",
        };

        static readonly Dictionary<string, string> Names = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["backquote"] = "`", ["quote"] = "'", ["semicolon"] = ";", ["comma"] = ",", ["period"] = ".", ["slash"] = "/",
            ["backslash"] = "\\", ["leftBracket"] = "[", ["rightBracket"] = "]", ["minus"] = "-", ["equals"] = "=",
            ["leftCtrl"] = "Left Control", ["rightCtrl"] = "Right Control", ["leftMeta"] = "Left System", ["rightMeta"] = "Right System",
            ["numpadPlus"] = "Numpad +", ["numpadMinus"] = "Numpad -", ["numpadMultiply"] = "Numpad *", ["numpadDivide"] = "Numpad /",
            ["numpadPeriod"] = "Numpad .", ["numpadEquals"] = "Numpad =", ["dpad"] = "D-Pad", ["anyKey"] = "Any Key",
        };

        internal static string ForPath(string path, bool useShortNames, bool withDevice)
        {
            if (string.IsNullOrEmpty(path)) return "";
            var (layout, controls) = ControlPaths.Split(ControlPaths.Normalize(path));
            string text = controls.Length == 0 ? Words(layout) : string.Join("/", controls.Select(c => ForControl(c, useShortNames)));
            if (withDevice && controls.Length > 0 && layout.Length > 0) text += " [" + layout + "]";
            return text;
        }

        static string ForControl(string control, bool useShortNames)
        {
            control = control.Trim('{', '}');
            if (useShortNames && ShortNames.TryGetValue(control, out string shortName)) return shortName;
            if (Names.TryGetValue(control, out string name)) return name;
            if (control.Length == 1) return control.ToUpperInvariant();
            if (control.StartsWith("digit") && control.Length == 6 && char.IsDigit(control[5])) return control.Substring(5);
            if (control.StartsWith("numpad") && control.Length == 7 && char.IsDigit(control[6])) return "Numpad " + control.Substring(6);
            if (control.Length <= 3 && (control[0] == 'f' || control[0] == 'F') && control.Skip(1).All(char.IsDigit)) return control.ToUpperInvariant();
            return Words(control);
        }

        internal static string ForInteraction(string interaction)
        {
            string n = interaction.Trim();
            int paren = n.IndexOf('(');
            if (paren >= 0) n = n.Substring(0, paren);
            switch (n.ToLowerInvariant())
            {
                case "hold": return "Hold";
                case "tap": return "Tap";
                case "slowtap": return "Long Tap";
                case "multitap": return "Multi-Tap";
                case "press": return "Press";
                default: return Words(n);
            }
        }

        /// <summary>"leftShift" -> "Left Shift", "buttonSouth" -> "Button South".</summary>
        static string Words(string camel)
        {
            if (string.IsNullOrEmpty(camel)) return "";
            var sb = new StringBuilder();
            for (int i = 0; i < camel.Length; i++)
            {
                char c = camel[i];
                if (i > 0 && (char.IsUpper(c) && !char.IsUpper(camel[i - 1]) || char.IsDigit(c) && !char.IsDigit(camel[i - 1])))
                    sb.Append(' ');
                sb.Append(i == 0 ? char.ToUpperInvariant(c) : c);
            }
            return sb.ToString();
        }
    }
}
