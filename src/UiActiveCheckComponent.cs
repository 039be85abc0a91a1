/*
 * Switches input to the UI action map while the object is enabled, and returns to the previous map
 * when it is disabled. A scene load starting first prevents that return. Each instance registers
 * itself with the input controller manager in Awake.
 */
using UnityEngine;

public class UiActiveCheckComponent : MonoBehaviour
{
    public bool isActive { get; private set; }

    private void Awake()
    {
        InputControllerManager.AddUIActiveComponent(this);
    }

    private void OnEnable()
    {
        isActive = true;

        PersistentInputManager.ChangeActionMapToUI();

        SceneLoader.onSceneLoading += OnExit;
    }

    private void OnExit()
    {
        SceneLoader.onSceneLoading -= OnExit;

        // Clearing the flag here means a disable during the scene change will not restore the
        // earlier action map.
        isActive = false;
    }

    private void OnDisable()
    {
        if (isActive)
        {
            isActive = false;
            PersistentInputManager.BackToLastActionMap(false);
        }
    }
}
