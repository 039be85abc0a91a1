// Stand-in for Unity's Input System package's actions: InputActionAsset, InputActionMap, InputAction (with its
// CallbackContext) and InputBinding. An asset is plain data (maps, actions, bindings in public fields a content file
// fills); actions are enabled and disabled by the scripts and performed by the host through InputSystem.PerformAction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    /// <summary>How an action reacts to input: Value and Button go started, performed, canceled; PassThrough only
    /// performs.</summary>
    public enum InputActionType
    {
        Value,
        Button,
        PassThrough,
    }

    internal enum InputActionPhase
    {
        Disabled,
        Waiting,
        Started,
        Performed,
        Canceled,
    }

    /// <summary>
    /// A set of action maps, loaded as data: <c>{"type": "InputActionAsset", "name": "...", "maps": [{"name": "UI",
    /// "actionList": [{"name": "Back", "actionType": "Button", "bindingList": [{"path": "&lt;Keyboard&gt;/escape",
    /// "groups": "Keyboard&amp;Mouse"}]}]}]}</c>. The owners (action to map, map to asset) are set on first use, since
    /// the loader only fills fields.
    /// </summary>
    public class InputActionAsset : ScriptableObject, IEnumerable<InputAction>
    {
        public List<InputActionMap> maps = new List<InputActionMap>();

        /// <summary>The PlayerInput components using this asset, told about every triggered action.</summary>
        [NonSerialized] internal List<PlayerInput> users = new List<PlayerInput>();

        /// <summary>Finds an action by name, or by "Map/Action"; throws KeyNotFoundException when there is none.</summary>
        public InputAction this[string actionNameOrId] =>
            FindAction(actionNameOrId) ?? throw new KeyNotFoundException($"Cannot find action '{actionNameOrId}' in '{this}'");

        /// <summary>An action by name (case-insensitive; the first map holding it wins) or by "Map/Action".</summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            if (actionNameOrId == null) throw new ArgumentNullException(nameof(actionNameOrId));
            Resolve();
            InputAction found = null;
            int slash = actionNameOrId.IndexOf('/');
            if (slash >= 0)
                found = FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1));
            if (found == null)
                foreach (InputActionMap map in maps)
                {
                    found = map?.FindAction(actionNameOrId);
                    if (found != null) break;
                }
            if (found == null && throwIfNotFound)
                throw new ArgumentException($"No action '{actionNameOrId}' in '{this}'", nameof(actionNameOrId));
            return found;
        }

        /// <summary>A map by name (case-insensitive), or null.</summary>
        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            if (nameOrId == null) throw new ArgumentNullException(nameof(nameOrId));
            Resolve();
            InputActionMap found = maps.FirstOrDefault(m => m != null && string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase));
            if (found == null && throwIfNotFound)
                throw new ArgumentException($"Cannot find action map '{nameOrId}' in '{this}'", nameof(nameOrId));
            return found;
        }

        /// <summary>Enables every action of every map.</summary>
        public void Enable()
        {
            Resolve();
            foreach (InputActionMap map in maps.ToList()) map?.Enable();
        }

        /// <summary>Disables every action of every map.</summary>
        public void Disable()
        {
            Resolve();
            foreach (InputActionMap map in maps.ToList()) map?.Disable();
        }

        /// <summary>All actions, map by map.</summary>
        public IEnumerator<InputAction> GetEnumerator()
        {
            Resolve();
            return maps.Where(m => m != null).SelectMany(m => m.actionList.Where(a => a != null)).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        // The asset is torn down with its actions off, as the package does.
        void OnDestroy() => Disable();

        /// <summary>Points every map at this asset and every action at its map.</summary>
        internal void Resolve()
        {
            maps ??= new List<InputActionMap>();
            foreach (InputActionMap map in maps)
            {
                if (map == null) continue;
                map.asset = this;
                map.Resolve();
            }
        }

        /// <summary>Tells the PlayerInput components using this asset that one of its actions triggered.</summary>
        internal void NotifyUsers(InputAction action, InputAction.CallbackContext context)
        {
            foreach (PlayerInput user in users.ToArray())
                if (Alive(user)) user.OnActionTriggered(action, context);
        }

        public override string ToString() => name;
    }

    /// <summary>A named group of actions, switched on and off together (PlayerInput.SwitchCurrentActionMap).</summary>
    [Serializable]
    public class InputActionMap
    {
        public string name;
        public List<InputAction> actionList = new List<InputAction>();

        [NonSerialized] internal InputActionAsset asset;

        /// <summary>True while any of its actions is enabled.</summary>
        public bool enabled
        {
            get
            {
                Resolve();
                return actionList.Any(a => a != null && a.enabled);
            }
        }

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            if (actionNameOrId == null) throw new ArgumentNullException(nameof(actionNameOrId));
            Resolve();
            InputAction found = actionList.FirstOrDefault(a => a != null && string.Equals(a.name, actionNameOrId, StringComparison.OrdinalIgnoreCase));
            if (found == null && throwIfNotFound)
                throw new ArgumentException($"No action '{actionNameOrId}' in '{this}'", nameof(actionNameOrId));
            return found;
        }

        public void Enable()
        {
            Resolve();
            foreach (InputAction action in actionList.ToList()) action?.Enable();
        }

        public void Disable()
        {
            Resolve();
            foreach (InputAction action in actionList.ToList()) action?.Disable();
        }

        internal void Resolve()
        {
            actionList ??= new List<InputAction>();
            foreach (InputAction action in actionList)
                if (action != null) action.map = this;
        }

        public override string ToString() => asset != null ? $"{asset.name}:{name}" : name;
    }

    /// <summary>
    /// An action: enabled or not, with bindings, raising started, performed and canceled when the host performs it
    /// (InputSystem.PerformAction). A handler that throws is logged and the other handlers still run.
    /// </summary>
    [Serializable]
    public class InputAction
    {
        public string name;
        public InputActionType actionType;
        public List<InputBinding> bindingList = new List<InputBinding>();

        [NonSerialized] internal InputActionMap map;
        [NonSerialized] bool m_Enabled;
        [NonSerialized] bool m_InProgress;

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        /// <summary>The map holding this action (set when its asset or map is first used).</summary>
        public InputActionMap actionMap => map;

        public bool enabled => m_Enabled;

        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>((bindingList ?? new List<InputBinding>()).ToArray());

        public void Enable()
        {
            if (m_Enabled) return;
            m_Enabled = true;
            InputSystem.enabledActions.Add(this);
        }

        /// <summary>Disables the action; one caught in the middle of being performed is canceled first.</summary>
        public void Disable()
        {
            if (!m_Enabled) return;
            if (m_InProgress)
            {
                m_InProgress = false;
                Raise(InputActionPhase.Canceled, null);
            }
            m_Enabled = false;
            InputSystem.enabledActions.Remove(this);
        }

        /// <summary>One press: started, performed, then canceled (the release, whose value is the default), stopping
        /// early if a handler disables the action. PassThrough actions only perform. A held press (a stick pushed one
        /// way) is released only after the next frame has run, so that the scripts' Update sees its value.</summary>
        internal void Trigger(object value, bool hold = false)
        {
            if (!m_Enabled) return;
            if (actionType == InputActionType.PassThrough)
            {
                Raise(InputActionPhase.Performed, value);
                return;
            }
            m_InProgress = true;
            Raise(InputActionPhase.Started, value);
            if (m_InProgress && m_Enabled) Raise(InputActionPhase.Performed, value);
            if (hold && m_InProgress && m_Enabled) InputSystem.heldActions.Add(this);
            else Release();
        }

        /// <summary>The release of a press: canceled, unless a handler disabled the action meanwhile.</summary>
        internal void Release()
        {
            if (m_InProgress && m_Enabled)
            {
                m_InProgress = false;
                Raise(InputActionPhase.Canceled, null);
            }
            m_InProgress = false;
        }

        void Raise(InputActionPhase phase, object value)
        {
            var context = new CallbackContext(this, phase, value);
            Action<CallbackContext> handlers = phase switch
            {
                InputActionPhase.Started => started,
                InputActionPhase.Performed => performed,
                _ => canceled,
            };
            if (handlers != null)
                foreach (Action<CallbackContext> handler in handlers.GetInvocationList())
                {
                    try { handler(context); }
                    catch (Exception e)
                    {
                        Debug.LogError($"{e.GetType().Name} while executing '{phase.ToString().ToLowerInvariant()}' callbacks of '{this}'");
                        Debug.LogException(e);
                    }
                }
            map?.asset?.NotifyUsers(this, context);
        }

        internal static bool Matches(InputBinding mask, InputBinding binding) =>
            ShareElement(mask.path, binding.path) && ShareElement(mask.groups, binding.groups) && ShareElement(mask.name, binding.name);

        /// <summary>A null mask matches anything; otherwise the ';'-separated lists need a common element.</summary>
        static bool ShareElement(string mask, string value)
        {
            if (mask == null) return true;
            if (value == null) return false;
            string[] values = value.Split(';');
            return mask.Split(';').Any(m => values.Any(v => string.Equals(m.Trim(), v.Trim(), StringComparison.OrdinalIgnoreCase)));
        }

        public override string ToString() => map != null ? $"{map.name}/{name}" : name;

        /// <summary>What a handler receives. <c>new CallbackContext()</c> and <c>default</c> read as nothing pressed.</summary>
        public struct CallbackContext
        {
            readonly InputAction m_Action;
            readonly InputActionPhase m_Phase;
            readonly object m_Value;

            internal CallbackContext(InputAction action, InputActionPhase phase, object value)
            {
                m_Action = action;
                m_Phase = phase;
                m_Value = value;
            }

            public InputAction action => m_Action;
            public bool started => m_Phase == InputActionPhase.Started;
            public bool performed => m_Phase == InputActionPhase.Performed;
            public bool canceled => m_Phase == InputActionPhase.Canceled;

            /// <summary>The value the action was performed with; default when there is none (a default context, or
            /// the release). A value of another type throws, as reading a control of the wrong type does.</summary>
            public TValue ReadValue<TValue>() where TValue : struct
            {
                switch (m_Value)
                {
                    case null:
                        return default;
                    case TValue v:
                        return v;
                    case bool b when typeof(TValue) == typeof(float) || typeof(TValue) == typeof(int) || typeof(TValue) == typeof(double):
                        return (TValue)Convert.ChangeType(b ? 1 : 0, typeof(TValue));
                    case IConvertible c when c is not string && (typeof(TValue) == typeof(float) || typeof(TValue) == typeof(int) || typeof(TValue) == typeof(double)):
                        return (TValue)Convert.ChangeType(c, typeof(TValue), System.Globalization.CultureInfo.InvariantCulture);
                }
                throw new InvalidOperationException(
                    $"Cannot read value of type '{typeof(TValue).Name}' from action '{m_Action}', which was performed with a value of type '{m_Value.GetType().Name}'");
            }

            /// <summary>Whether the value is past the button press point (0.5).</summary>
            public bool ReadValueAsButton()
            {
                switch (m_Value)
                {
                    case bool b: return b;
                    case Vector2 v: return v.magnitude >= 0.5f;
                    case Vector3 v: return v.magnitude >= 0.5f;
                    case IConvertible c when c is not string:
                        return Math.Abs(Convert.ToDouble(c, System.Globalization.CultureInfo.InvariantCulture)) >= 0.5;
                    default: return false;
                }
            }
        }
    }

    /// <summary>One binding of an action to a control path, with an optional override (a rebinding).</summary>
    [Serializable]
    public struct InputBinding
    {
        /// <summary>Name of a composite part ("up", "left", ...); usually empty.</summary>
        public string name;
        public string path;
        public string interactions;
        /// <summary>Control schemes, ';'-separated ("Keyboard&amp;Mouse", "Gamepad").</summary>
        public string groups;
        public bool isComposite;
        public bool isPartOfComposite;
        public string overridePath;
        public string overrideInteractions;

        public string effectivePath => overridePath ?? path;
        public string effectiveInteractions => overrideInteractions ?? interactions;

        /// <summary>A mask matching the bindings in that control scheme.</summary>
        public static InputBinding MaskByGroup(string group) => new InputBinding { groups = group };

        /// <summary>A readable name of the bound control, e.g. "Space", "E", "Button South" (short names such as
        /// "A" or "LMB" unless DontUseShortDisplayNames); interactions come first ("Hold E"); "" when unbound.</summary>
        public string ToDisplayString(DisplayStringOptions options = default)
        {
            string shown = (options & DisplayStringOptions.IgnoreBindingOverrides) != 0 ? path : effectivePath;
            string text = DisplayNames.ForPath(shown, (options & DisplayStringOptions.DontUseShortDisplayNames) == 0,
                (options & DisplayStringOptions.DontOmitDevice) != 0);
            if (text.Length == 0) return text;
            string shownInteractions = (options & DisplayStringOptions.IgnoreBindingOverrides) != 0 ? interactions : effectiveInteractions;
            if ((options & DisplayStringOptions.DontIncludeInteractions) == 0 && !string.IsNullOrEmpty(shownInteractions))
            {
                string names = string.Join(" or ", shownInteractions.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(i => DisplayNames.ForInteraction(i)).Where(n => n.Length > 0));
                if (names.Length > 0) text = names + " " + text;
            }
            return text;
        }

        public override string ToString() => effectivePath ?? "";

        [Flags]
        public enum DisplayStringOptions
        {
            DontUseShortDisplayNames = 1 << 0,
            DontOmitDevice = 1 << 1,
            DontIncludeInteractions = 1 << 2,
            IgnoreBindingOverrides = 1 << 3,
        }
    }
}
