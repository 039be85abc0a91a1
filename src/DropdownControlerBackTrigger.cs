/*
 * When a dropdown opens with controller support on, binds the Back action to close it, moves
 * selection to its first option and remembers the menu's back button so Back can return focus
 * there. Binding and unbinding go through PersistentInputManager. A flag records whether the Back
 * handler is attached, so unbinding removes it only when it was added.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Selectable = UnityEngine.UI.Selectable;

[RequireComponent(typeof(EventTrigger))]
public class DropdownControlerBackTrigger : MonoBehaviour
{
    [SerializeField]
    private MenuSettings menuSetting;

    [SerializeField]
    private TMP_Dropdown thisDropdown;

    private Selectable lastSelectable;

    private bool callbackConnected;


    public void DropdownClick()
    {
        // Does nothing unless the session uses a controller and controller support is activated.
        if (!menuSetting.SessionController.UsesController || !PersistentInputManager.controlerSupportActivated)
        {
            return;
        }
        
        callbackConnected = true;
        PersistentInputManager.AddToActionMap(null, BindControllerKeys());

        // The back button is captured before LastClickedButton runs, and it receives selection
        // again when Back closes the list.
        lastSelectable = menuSetting.currentBackButton;

        if (menuSetting.SessionController.UsesController)
        {
            menuSetting.LastClickedButton(thisDropdown);
            LookForFirstDropDownOption();
        }
    }
    
    private void OnDisable()
    {
        if (menuSetting.SessionController.UsesController)
        {
            PersistentInputManager.RemoveFromActionMap(null, RemoveControllerKeys());
        }
    }
    
    public IEnumerator RemoveControllerKeys()
    {
        if (callbackConnected)
        {
            PersistentInputManager.s_playerInput.actions["Back"].performed -= OneSettingClickBackwards;
        }
        callbackConnected = false;
        yield return null;
    }

    public IEnumerator BindControllerKeys()
    {
        
        // Removing the handler first keeps a single subscription even if the dropdown opens twice
        // before Back is pressed.
        PersistentInputManager.s_playerInput.actions["Back"].performed -= OneSettingClickBackwards;
        PersistentInputManager.s_playerInput.actions["Back"].performed += OneSettingClickBackwards;

        yield return null;
    }

    private void OneSettingClickBackwards(InputAction.CallbackContext context)
    {
        // Unbinds first, then hides the list and hands selection back to the button stored on
        // opening.
        PersistentInputManager.RemoveFromActionMap(null, RemoveControllerKeys());
        thisDropdown.Hide();
        menuSetting.LastClickedButton(lastSelectable);
    }

    private void LookForFirstDropDownOption()
    {
        // Selects the first child, in hierarchy order, tagged "DropDown Entree".
        PersistentInputManager.SetFirstSelected(GetComponentsInChildren<RectTransform>().ToList()
            .Where(x => x.tag == "DropDown Entree").FirstOrDefault().gameObject);
    }
}
