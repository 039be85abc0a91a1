/*
 * While this object is active, the parley cards screen is shown and the controller Cancel action
 * is bound to CloseParleyScreen. Deactivating the object, including through that Cancel press,
 * hides the screen and removes the binding in OnDisable. Only controller bindings are passed; the
 * keyboard argument is null.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;

public class CloseParleyScreenTrigger : MonoBehaviour
{
    public CharacterScreen characterScreen;
    
    private void OnEnable()
    {
        if(characterScreen)
            characterScreen.TogglePartlyCardsScreen(true);
        
        PersistentInputManager.AddToActionMap(null, BindControllerKeys());
    }

    private void OnDisable()
    {
        if(characterScreen)
            characterScreen.TogglePartlyCardsScreen(false);
        
        PersistentInputManager.RemoveFromActionMap(null, RemoveControllerKeys());
    }
    
    public IEnumerator BindControllerKeys()
    {
        PersistentInputManager.s_playerInput.actions["Cancel"].performed += CloseParleyScreen;

        yield return null;
    }
    
    public IEnumerator RemoveControllerKeys()
    {
        PersistentInputManager.s_playerInput.actions["Cancel"].performed -= CloseParleyScreen;

        yield return null;
    }

    public void CloseParleyScreen(InputAction.CallbackContext context)
    {
        // Deactivating fires OnDisable, which unbinds Cancel and hides the screen.
        gameObject.SetActive(false);
    }
}
