// Stand-in for Unity's Input System package's PlayerInput component and its UI input module
// (InputSystemUIInputModule): PlayerInput owns an action asset, keeps one current action map enabled and forwards
// triggered actions to its actionEvents; the UI module moves and presses its event system's selection.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.InputSystem
{
    public class PlayerInput : MonoBehaviour
    {
        [SerializeField] InputActionAsset m_Actions;
        [SerializeField] Camera m_Camera;

        /// <summary>The map made current when the component is enabled without one.</summary>
        public string defaultActionMap;

        /// <summary>Events called for every phase of the action they name (see ActionEvent).</summary>
        public List<ActionEvent> actionEvents = new List<ActionEvent>();

        [NonSerialized] InputActionMap m_CurrentActionMap;
        [NonSerialized] bool m_Enabled;
        [NonSerialized] bool m_InputActive;

        /// <summary>The action asset; setting it while enabled switches input over to the new asset.</summary>
        public InputActionAsset actions
        {
            get => m_Actions;
            set
            {
                if (ReferenceEquals(m_Actions, value)) return;
                if (m_Enabled) DeactivateInput();
                m_CurrentActionMap = null;
                m_Actions = value;
                if (m_Enabled) ActivateInput();
            }
        }

        /// <summary>The enabled map chosen by SwitchCurrentActionMap (or defaultActionMap).</summary>
        public InputActionMap currentActionMap
        {
            get => m_CurrentActionMap;
            private set
            {
                // As in the package: only the previous current map is disabled; other maps keep their state.
                InputActionMap old = m_CurrentActionMap;
                m_CurrentActionMap = null;
                old?.Disable();
                m_CurrentActionMap = value;
                m_CurrentActionMap?.Enable();
            }
        }

        public Camera camera
        {
            get => m_Camera;
            set => m_Camera = value;
        }

        /// <summary>Makes that map current: the previous current map is disabled and this one enabled. Logs an
        /// error and does nothing while the component is disabled or when the map does not exist.</summary>
        public void SwitchCurrentActionMap(string mapNameOrId)
        {
            if (!m_Enabled)
            {
                Debug.LogError($"Cannot switch to actions '{mapNameOrId}'; input is not enabled");
                return;
            }
            InputActionMap map = m_Actions != null ? m_Actions.FindActionMap(mapNameOrId) : null;
            if (map == null)
            {
                Debug.LogError($"Cannot find action map '{mapNameOrId}' in actions '{m_Actions}'");
                return;
            }
            currentActionMap = map;
        }

        void OnEnable()
        {
            m_Enabled = true;
            ActivateInput();
        }

        void OnDisable()
        {
            m_Enabled = false;
            DeactivateInput();
        }

        void ActivateInput()
        {
            if (m_Actions == null) return;
            m_InputActive = true;
            if (!m_Actions.users.Contains(this)) m_Actions.users.Add(this);
            if (m_CurrentActionMap == null && !string.IsNullOrEmpty(defaultActionMap))
                SwitchCurrentActionMap(defaultActionMap);
            else
                m_CurrentActionMap?.Enable();
        }

        void DeactivateInput()
        {
            m_CurrentActionMap?.Disable();
            m_InputActive = false;
            if (m_Actions != null) m_Actions.users.Remove(this);
        }

        /// <summary>Calls the actionEvents naming the action (any phase), while input is active.</summary>
        internal void OnActionTriggered(InputAction action, InputAction.CallbackContext context)
        {
            if (!m_InputActive || actionEvents == null) return;
            foreach (ActionEvent ev in actionEvents.ToArray())
            {
                if (ev == null || !ev.Names(action)) continue;
                try { ev.Invoke(context); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        /// <summary>A UnityEvent for one action, named "Map/Action" (or just "Action").</summary>
        [Serializable]
        public class ActionEvent : UnityEvent<InputAction.CallbackContext>
        {
            [SerializeField] string m_ActionName;

            public ActionEvent() { }

            public ActionEvent(InputAction action)
            {
                m_ActionName = action.actionMap != null ? action.actionMap.name + "/" + action.name : action.name;
            }

            public ActionEvent(string actionName)
            {
                m_ActionName = actionName;
            }

            public string actionName => m_ActionName;

            internal bool Names(InputAction action)
            {
                if (string.IsNullOrEmpty(m_ActionName)) return false;
                string wanted = m_ActionName;
                int bracket = wanted.IndexOf('[');
                if (bracket >= 0) wanted = wanted.Substring(0, bracket);
                string full = action.actionMap != null ? action.actionMap.name + "/" + action.name : action.name;
                return string.Equals(wanted, full, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(wanted, action.name, StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}

namespace UnityEngine.InputSystem.UI
{
    /// <summary>
    /// The UI input module of the Input System, beside its EventSystem. While enabled and its event system is the current
    /// one, the "UI/Navigate" action of its actions asset moves the selection along the selected Selectable's navigation
    /// (the stronger axis of the value wins), and "UI/Submit" sends a submit to the selected object (a button's click).
    /// The scripts toggle it (enabled off and on) to make it pick up the new action map. Pointer events come from the host.
    /// </summary>
    public class InputSystemUIInputModule : BaseInputModule
    {
        /// <summary>The asset whose UI actions drive the module (the scene gives it the controller's asset).</summary>
        public InputActionAsset actionsAsset;

        [NonSerialized] InputAction m_Move;
        [NonSerialized] InputAction m_Submit;

        void OnEnable()
        {
            m_Move = actionsAsset != null ? actionsAsset.FindAction("UI/Navigate") : null;
            m_Submit = actionsAsset != null ? actionsAsset.FindAction("UI/Submit") : null;
            if (m_Move != null) m_Move.performed += Navigate;
            if (m_Submit != null) m_Submit.performed += Submit;
        }

        void OnDisable()
        {
            if (m_Move != null) m_Move.performed -= Navigate;
            if (m_Submit != null) m_Submit.performed -= Submit;
        }

        /// <summary>The selected object, while this module's event system is the current one.</summary>
        GameObject Selected(out EventSystem system)
        {
            system = GetComponent<EventSystem>();
            return system != null && system == EventSystem.current ? system.currentSelectedGameObject : null;
        }

        void Navigate(InputAction.CallbackContext context)
        {
            GameObject selected = Selected(out EventSystem system);
            Selectable from = selected != null ? selected.GetComponent<Selectable>() : null;
            if (from == null || !from.IsActive()) return;
            Vector2 move = context.ReadValue<Vector2>();
            Selectable to = Mathf.Abs(move.x) > Mathf.Abs(move.y)
                ? (move.x > 0 ? from.FindSelectableOnRight() : from.FindSelectableOnLeft())
                : (move.y > 0 ? from.FindSelectableOnUp() : from.FindSelectableOnDown());
            if (to != null && to.IsActive()) system.SetSelectedGameObject(to.gameObject);
        }

        void Submit(InputAction.CallbackContext context)
        {
            GameObject selected = Selected(out EventSystem system);
            if (selected != null) ExecuteEvents.Execute(selected, new BaseEventData(system), ExecuteEvents.submitHandler);
        }
    }
}
