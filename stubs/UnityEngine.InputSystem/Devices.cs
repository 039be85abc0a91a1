// Stand-in for Unity's Input System package's devices and the static InputSystem: a keyboard and a mouse always
// attached, no gamepad unless the host adds one, device-change events, and the host-facing entry points that stand in
// for real input (performing actions, typing keys, moving and clicking the mouse, plugging gamepads).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum InputDeviceChange
    {
        Added,
        Removed,
        Disconnected,
        Reconnected,
        Enabled,
        Disabled,
        UsageChanged,
        ConfigurationChanged,
        SoftReset,
        HardReset,
    }

    /// <summary>What the device reported about itself.</summary>
    public struct InputDeviceDescription
    {
        public string manufacturer { get; set; }
    }

    public class InputDevice : InputControl
    {
        internal readonly List<InputControl> controls = new List<InputControl>();
        InputDeviceDescription m_Description;

        internal InputDevice(string layout, string manufacturer) : base(layout, null)
        {
            device = this;
            m_Description.manufacturer = manufacturer ?? "";
        }

        public InputDeviceDescription description => m_Description;

        public ReadOnlyArray<InputControl> allControls => new ReadOnlyArray<InputControl>(controls.ToArray());

        internal T Add<T>(T control) where T : InputControl
        {
            control.device = this;
            controls.Add(control);
            return control;
        }

        /// <summary>The button of that name, or null.</summary>
        internal ButtonControl Button(string controlName) =>
            controls.OfType<ButtonControl>().FirstOrDefault(c => string.Equals(c.controlName, controlName, StringComparison.OrdinalIgnoreCase));
    }

    public class Keyboard : InputDevice
    {
        public static Keyboard current { get; } = new Keyboard();

        internal Keyboard() : base("Keyboard", "")
        {
            anyKey = Add(new AnyKeyControl());
        }

        public AnyKeyControl anyKey { get; }

        /// <summary>The key of that name, made when first typed.</summary>
        internal ButtonControl Key(string keyName) => Button(keyName) ?? Add(new ButtonControl(keyName));
    }

    public class Mouse : InputDevice
    {
        public static Mouse current { get; } = new Mouse();

        internal Mouse() : base("Mouse", "")
        {
            position = Add(new Vector2Control("position"));
            leftButton = Add(new ButtonControl("leftButton"));
            rightButton = Add(new ButtonControl("rightButton"));
            Add(new ButtonControl("middleButton"));
        }

        public Vector2Control position { get; }
        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
    }

    public class Gamepad : InputDevice
    {
        static readonly string[] ButtonNames =
        {
            "buttonSouth", "buttonEast", "buttonWest", "buttonNorth", "leftShoulder", "rightShoulder", "leftTrigger",
            "rightTrigger", "start", "select", "leftStickPress", "rightStickPress", "dpad/up", "dpad/down", "dpad/left", "dpad/right",
        };

        /// <summary>The last gamepad added, or null when none is attached (the default).</summary>
        public static Gamepad current { get; internal set; }

        internal Gamepad(string manufacturer) : base("Gamepad", manufacturer)
        {
            Add(new Vector2Control("leftStick"));
            Add(new Vector2Control("rightStick"));
            foreach (string name in ButtonNames) Add(new ButtonControl(name));
        }
    }

    /// <summary>
    /// The input system. Besides the package's own members (devices, onDeviceChange), it holds the host-facing entry
    /// points of this stand-in, which replace real hardware input; they are not part of the package.
    /// </summary>
    public static class InputSystem
    {
        static readonly List<InputDevice> attached = new List<InputDevice> { Keyboard.current, Mouse.current };

        /// <summary>Actions currently enabled, in the order they were enabled.</summary>
        internal static readonly List<InputAction> enabledActions = new List<InputAction>();

        /// <summary>Interactive rebindings waiting for a control.</summary>
        internal static readonly List<InputActionRebindingExtensions.RebindingOperation> pendingRebinds =
            new List<InputActionRebindingExtensions.RebindingOperation>();

        /// <summary>Typed stick directions held until the end of the next frame.</summary>
        internal static readonly List<InputAction> heldActions = new List<InputAction>();

        /// <summary>Stand-in entry point for the player loop, after each frame: lets go of the held stick directions.</summary>
        public static void ReleaseHeld()
        {
            InputAction[] held = heldActions.ToArray();
            heldActions.Clear();
            foreach (InputAction action in held) action.Release();
        }

        public static ReadOnlyArray<InputDevice> devices => new ReadOnlyArray<InputDevice>(attached.ToArray());

        public static event Action<InputDevice, InputDeviceChange> onDeviceChange;

        // ---- Host-facing entry points (stand-in only) ----

        /// <summary>
        /// Stand-in entry point: performs every enabled action of that name (in any asset or map): started, performed,
        /// then canceled, as one press and release. The value is what CallbackContext.ReadValue returns (a Vector2 for
        /// a stick or scroll, a float...); null means a pressed button (1f, ReadValueAsButton true). On canceled the
        /// value reads as the default, as a released control does. Returns how many actions were performed.
        /// </summary>
        public static int PerformAction(string actionName, object value = null)
        {
            int count = 0;
            foreach (InputAction action in enabledActions.ToArray())
            {
                if (action.name != actionName || !action.enabled) continue;
                InputActionAsset asset = action.actionMap?.asset;
                if (!ReferenceEquals(asset, null) && !Object.Alive(asset)) continue;
                action.Trigger(value ?? 1f);
                count++;
            }
            return count;
        }

        /// <summary>
        /// Stand-in entry point: the user types a control, e.g. "&lt;Keyboard&gt;/k" (a bare "k" means a keyboard key;
        /// "&lt;Mouse&gt;/leftButton" and "&lt;Gamepad&gt;/buttonSouth" work too). The control (and, for a key,
        /// Keyboard.anyKey) reads as pressed this frame, and a pending interactive rebinding that does not exclude the
        /// path completes with it. Otherwise every enabled action with a binding whose effective path is that control
        /// (its override, else its path) is performed, as a press of that key performs the actions bound to it; a
        /// stick's or d-pad's direction ("&lt;Gamepad&gt;/leftStick/right", "&lt;Gamepad&gt;/dpad/up") also performs the
        /// actions bound to the whole stick or d-pad, with that direction as their Vector2 value.
        /// </summary>
        public static void TypeKey(string controlPath)
        {
            string path = ControlPaths.Normalize(controlPath);
            if (string.IsNullOrEmpty(path)) throw new ArgumentException("A control path is needed", nameof(controlPath));
            var (layout, controls) = ControlPaths.Split(path);
            string controlName = string.Join("/", controls);
            if (string.Equals(layout, "Keyboard", StringComparison.OrdinalIgnoreCase))
            {
                Keyboard.current.Key(controlName).Tap();
                Keyboard.current.anyKey.Tap();
            }
            else if (string.Equals(layout, "Mouse", StringComparison.OrdinalIgnoreCase))
                Mouse.current.Button(controlName)?.Tap();
            else if (Gamepad.current != null && string.Equals(layout, "Gamepad", StringComparison.OrdinalIgnoreCase))
                Gamepad.current.Button(controlName)?.Tap();

            bool rebound = false;
            foreach (InputActionRebindingExtensions.RebindingOperation op in pendingRebinds.ToArray())
                if (!op.Excludes(path))
                {
                    op.Complete(path);
                    rebound = true;
                }
            if (rebound) return;
            var (stick, direction) = Direction(path);
            // A whole stick typed without a direction reads as the stick at rest.
            object value = attached.Any(d => string.Equals(d.controlName, layout, StringComparison.OrdinalIgnoreCase)
                && d.controls.OfType<Vector2Control>().Any(c => string.Equals(c.controlName, controlName, StringComparison.OrdinalIgnoreCase)))
                ? new Vector2() : (object)1f;
            foreach (InputAction action in enabledActions.ToArray())
            {
                if (!action.enabled || action.bindingList == null) continue;
                InputActionAsset asset = action.actionMap?.asset;
                if (!ReferenceEquals(asset, null) && !Object.Alive(asset)) continue;
                if (action.bindingList.Any(b => string.Equals(ControlPaths.Normalize(b.effectivePath), path, StringComparison.OrdinalIgnoreCase)))
                    action.Trigger(value);
                else if (direction != null && action.bindingList.Any(b => string.Equals(ControlPaths.Normalize(b.effectivePath), stick, StringComparison.OrdinalIgnoreCase)))
                    action.Trigger(direction.Value, true);
            }
        }

        /// <summary>A stick's or d-pad's direction ("&lt;Gamepad&gt;/leftStick/right") as the whole control's value: the
        /// control's path and the unit Vector2 that way; null for any other path.</summary>
        static (string stick, Vector2? direction) Direction(string path)
        {
            int slash = path.LastIndexOf('/');
            Vector2? direction = path.Substring(slash + 1).ToLowerInvariant() switch
            {
                "up" => new Vector2(0f, 1f), "down" => new Vector2(0f, -1f), "left" => new Vector2(-1f, 0f), "right" => new Vector2(1f, 0f), _ => (Vector2?)null,
            };
            return (path.Substring(0, slash), direction);
        }

        /// <summary>Stand-in entry point: moves the mouse pointer (Mouse.current.position).</summary>
        public static void SetPointer(Vector2 position) => Mouse.current.position.Set(position);

        /// <summary>Stand-in entry point: presses (true) or releases (false) the left mouse button. A press reads as
        /// wasPressedThisFrame in the next frame; a click is a press and a release, even between the same frames.</summary>
        public static void SetLeftMouseButton(bool down) => Mouse.current.leftButton.SetHeld(down);

        /// <summary>Stand-in entry point: plugs in a gamepad, which becomes Gamepad.current; raises onDeviceChange
        /// (Added).</summary>
        public static Gamepad AddGamepad(string manufacturer = "")
        {
            var pad = new Gamepad(manufacturer);
            attached.Add(pad);
            Gamepad.current = pad;
            RaiseDeviceChange(pad, InputDeviceChange.Added);
            return pad;
        }

        /// <summary>Stand-in entry point: unplugs a device (a gamepad; the keyboard and mouse stay); raises
        /// onDeviceChange (Disconnected), as an unplugged device does.</summary>
        public static void UnplugDevice(InputDevice device)
        {
            if (device == null || device is Keyboard || device is Mouse || !attached.Remove(device)) return;
            if (Gamepad.current == device) Gamepad.current = attached.OfType<Gamepad>().LastOrDefault();
            RaiseDeviceChange(device, InputDeviceChange.Disconnected);
        }

        /// <summary>A fresh process: only the keyboard and mouse, nothing pressed and the pointer at the origin, no enabled
        /// actions, no pending rebinding.</summary>
        internal static void Reset()
        {
            foreach (InputControl control in Keyboard.current.controls.Concat(Mouse.current.controls))
                if (control is ButtonControl button) button.Clear();
            Mouse.current.position.Set(default);
            attached.RemoveAll(d => !(d is Keyboard || d is Mouse));
            Gamepad.current = null;
            onDeviceChange = null;
            enabledActions.Clear();
            pendingRebinds.Clear();
            heldActions.Clear();
        }

        static void RaiseDeviceChange(InputDevice device, InputDeviceChange change)
        {
            Action<InputDevice, InputDeviceChange> handlers = onDeviceChange;
            if (handlers == null) return;
            foreach (Action<InputDevice, InputDeviceChange> handler in handlers.GetInvocationList())
            {
                try { handler(device, change); }
                catch (Exception e)
                {
                    Debug.LogError($"{e.GetType().Name} while executing 'InputSystem.onDeviceChange' callbacks");
                    Debug.LogException(e);
                }
            }
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    /// <summary>A button. A press shows in wasPressedThisFrame during the frame after it (input is read at the start
    /// of a frame) and, if it happened inside a frame, for the rest of that frame too.</summary>
    public class ButtonControl : InputControl
    {
        bool m_Held;
        int m_PressFrame = int.MinValue;

        internal ButtonControl(string name) : base(name, null) { }

        public bool wasPressedThisFrame => Time.frameCount == m_PressFrame || Time.frameCount == m_PressFrame + 1;

        public bool isPressed => m_Held || wasPressedThisFrame;

        internal void Tap() => m_PressFrame = Time.frameCount;

        /// <summary>Released and never pressed (a fresh process).</summary>
        internal void Clear()
        {
            m_Held = false;
            m_PressFrame = int.MinValue;
        }

        internal void SetHeld(bool held)
        {
            if (held && !m_Held) Tap();
            m_Held = held;
        }
    }

    /// <summary>Keyboard.anyKey: pressed whenever any key is.</summary>
    public class AnyKeyControl : ButtonControl
    {
        internal AnyKeyControl() : base("anyKey") { }
    }

    public class Vector2Control : InputControl
    {
        Vector2 m_Value;

        internal Vector2Control(string name) : base(name, null) { }

        public Vector2 value => m_Value;

        public Vector2 ReadValue() => m_Value;

        internal void Set(Vector2 v) => m_Value = v;
    }
}

namespace UnityEngine.InputSystem
{
    /// <summary>A control of a device (a button, a stick, the device itself).</summary>
    public abstract class InputControl
    {
        internal readonly string controlName;
        internal InputDevice device;

        internal InputControl(string name, InputDevice device)
        {
            controlName = name;
            this.device = device;
        }

        public override string ToString() => device == null || device == this ? controlName : $"<{device.controlName}>/{controlName}";
    }
}
