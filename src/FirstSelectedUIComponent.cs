/*
 * Keeps a remembered UI element selected for gamepad use. On enable it selects that element when a
 * controller is active. On a controller change it selects the element again, or clears selection
 * when the controller goes away or the object is inactive. Other code can replace the remembered
 * element and choose whether to select it at once.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Debug = UnityEngine.Debug;

public class FirstSelectedUIComponent: MonoBehaviour
{
    [Tooltip("Can be left empty if it would be set by the overal UI controller")]
    public GameObject firstSelected;

    private void OnEnable()
    {
        // Subscribes only once the input manager has loaded and controller support is on.
        // OnDisable removes the handler in every case, which has no effect if it was never
        // attached.
        if (PersistentInputManager.IsDoneLoading && PersistentInputManager.controlerSupportActivated)
        {
            PersistentInputManager.onControllerChange += ReSellect;
        }

        if (PersistentInputManager.IsDoneLoading && firstSelected != null && PersistentInputManager.IsControllerActive)
        {
            PersistentInputManager.SetFirstSelected(firstSelected);
        }
    }

    private void OnDisable()
    {
        PersistentInputManager.onControllerChange -= ReSellect;
    }

    /// <summary>
    /// A null argument keeps the stored element, and withoutTriggering only stores the element
    /// without selecting it.
    /// </summary>
    public void SetCurrenltySellected(GameObject selected = null, bool withoutTriggering = false)
    {
        if (selected != null)
        {
            firstSelected = selected;
        }

        if (withoutTriggering)
        {
            return;
        }

        PersistentInputManager.SetFirstSelected(firstSelected);
    }

    public void SellectCurrenltySellected()
    {
        if (firstSelected != null && PersistentInputManager.IsControllerActive)
        {
            PersistentInputManager.SetFirstSelected(firstSelected);
        }
    }

    /// <summary>
    /// Does the same as the overload above, but with a signature that an input action callback can
    /// use.
    /// </summary>
    public void SellectCurrenltySellected(InputAction.CallbackContext c)
    {
        if (firstSelected != null && PersistentInputManager.IsControllerActive)
        {
            PersistentInputManager.SetFirstSelected(firstSelected);
        }
    }

    private void ReSellect(bool ControllerActive)
    {
        //Workaroun for unity bug. for some reason Autonavigation isnt always setup properly the first 1-2 sceund after an element gets enabled with all child objects enabled as well. 
        StartCoroutine(reSellect(ControllerActive));
    }

    private System.Collections.IEnumerator reSellect(bool ControllerActive)
    {
        yield return new WaitForSeconds(0.1f);
        if (ControllerActive && gameObject.activeInHierarchy)
        {
            if (firstSelected != null)
            {
                PersistentInputManager.SetFirstSelected(firstSelected);
            }
        }
        else
        {
            // Clears selection when the controller is not active or when this object is no longer
            // active in the hierarchy.
            PersistentInputManager.SetFirstSelected(null);
        }
    }
}
