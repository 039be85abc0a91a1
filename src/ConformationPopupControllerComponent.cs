/*
 * Lets a gamepad confirm or cancel a popup. While the popup is enabled, the Submit and Cancel
 * actions click the matching button and then hide the popup. Enabling binds those actions and
 * registers with InputControllerManager; disabling undoes both in reverse order.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class ConformationPopupControllerComponent : MonoBehaviour
{
    [SerializeField] 
     private Button submitButton;
     
     [SerializeField] 
     private Button cancelButton;

     private void OnEnable()
     {
         // Passing null for the keyboard part means only controller actions are bound.
         PersistentInputManager.AddToActionMap(null, BindControllerKeys());
         InputControllerManager.AddConformationPopupControllerComponent(this);
     }

     public IEnumerator BindControllerKeys()
     {
         PersistentInputManager.s_playerInput.actions["Submit"].performed += invokeSubmitButton;
         PersistentInputManager.s_playerInput.actions["Cancel"].performed += invokeCancelButton;

         yield return null;
     }

     private void OnDisable()
     {
         InputControllerManager.RemoveConformationPopupControllerComponent(this);
         PersistentInputManager.RemoveFromActionMap(null, RemoveControllerKeys());
     }

     public IEnumerator RemoveControllerKeys()
     {
         PersistentInputManager.s_playerInput.actions["Submit"].performed -= invokeSubmitButton;
         PersistentInputManager.s_playerInput.actions["Cancel"].performed -= invokeCancelButton;
         yield return null;
     }

     private void invokeSubmitButton(InputAction.CallbackContext context)
     {
         // Deactivating the object runs OnDisable, which removes both handlers, so later presses
         // no longer reach this popup.
         submitButton.onClick.Invoke();
         gameObject.SetActive(false);
     }

     private void invokeCancelButton(InputAction.CallbackContext context)
     {
         cancelButton.onClick.Invoke();
         gameObject.SetActive(false);
     }
}
