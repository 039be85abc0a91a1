/*
 * Controls the camp exit point. SetCampLeavable toggles the marker, appear particle and controller
 * hint. When a controller is in use and leaving is allowed, it queues BindControllerKeys to hook
 * the Exit Camp input action to the click path. Mouse clicks, pointer clicks and that action all
 * reach OnClick, which opens the CampController's leave window, animates and plays a voice line
 * only if CanLeaveCamp agrees. Hover highlighting is gated the same way, and OnDestroy unhooks the
 * action.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public class ExitCampInteractable : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    #region References

    public CampController CampController;

    public GameObject ActiveMarker;
    public GameObject AppearParticle;

    public GameObject HighlightImage;
    public TMPro.TextMeshProUGUI InteractableName;
    public AudioClip HoverSound;
    public AudioClip InteractSound;

    public Animator Animator;

    #endregion
    
    [Header("Controller support")]
    [SerializeField] private GameObject controlerPreview;

    private bool status;

    public void SetCampLeavable(bool currentStatus)
    {
        status = currentStatus;
        ActiveMarker.SetActive(status);
        AppearParticle.SetActive(status);
        controlerPreview.SetActive(status);
        // Binding happens only when leaving is switched on. Switching it off leaves an earlier
        // binding in place, and OnClick's CanLeaveCamp check then decides whether the action does
        // anything.
        if (CampController.SessionController.UsesController)
        {
            if (status)
            {
                if (PersistentInputManager.controlerSupportActivated)
                {
                    // BindControllerKeys keeps a single performed handler, so repeated calls
                    // (after each camp encounter) do not stack it.
                    PersistentInputManager.AddToActionMap(null, BindControllerKeys());
                }
            }
        }
    }

    /// <summary>
    /// Built as a coroutine so it can be handed to PersistentInputManager.AddToActionMap; the
    /// rebinding runs on its first step, before the single yield.
    /// </summary>
    public IEnumerator BindControllerKeys()
    {
            PersistentInputManager.s_playerInput.actions["Exit Camp"].performed -= OnClickCallback;
            PersistentInputManager.s_playerInput.actions["Exit Camp"].performed += OnClickCallback;           
            yield return null;
    }

    private void OnDestroy()
    {
        // The shared player input may already be gone during shutdown, so the unhook is guarded.
        if (PersistentInputManager.s_playerInput != null)
        {
            PersistentInputManager.s_playerInput.actions["Exit Camp"].performed -= OnClickCallback;
        }
    }
    
    private void HoverBuilding()
    {
        HighlightImage.SetActive(true);
        InteractableName.gameObject.SetActive(true);
    }

    private void UnhoverBuilding()
    {
        HighlightImage.SetActive(false);
        InteractableName.gameObject.SetActive(false);
    }

    #region Mouse

    public void OnPointerClick(PointerEventData eventData)
    {
        OnClick();
    }

    /// <summary>
    /// Collider clicks made while the pointer is over UI are ignored, so menus in front of the exit
    /// are not clicked through.
    /// </summary>
    public void OnMouseDown()
    {
        if (EventSystem.current.IsPointerOverGameObject())
        {
            return;
        }

        OnClick();
    }

    private void OnClickCallback(InputAction.CallbackContext context)
    {
        OnClick();
    }

    /// <summary>
    /// The animation trigger and voice line fire only together with opening the leave window.
    /// </summary>
    private void OnClick()
    {
        if (CampController.CanLeaveCamp())
        {
            CampController.LeaveCampWindow.SetActive(true);

            Animator.SetTrigger("Activate");
            SoundController.Instance.PlayVoiceTrack(InteractSound, 0.75f);
        }
    }

    #endregion

    #region Hover

    public void OnPointerEnter(PointerEventData eventData)
    {
        OnEnter();
    }

    public void OnMouseEnter()
    {
        OnEnter();
    }   

    /// <summary>
    /// The highlight and hover sound appear only while CanLeaveCamp is true; the sound is skipped
    /// when no SoundController exists.
    /// </summary>
    private void OnEnter()
    {
        if (CampController.CanLeaveCamp())
        {
            HoverBuilding();
            if (SoundController.Instance)
            {
                SoundController.Instance.PlayEffect(HoverSound, 0.1f);
            }
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        OnExit();
    }

    public void OnMouseExit()
    {
        OnExit();
    }

    /// <summary>
    /// Unhighlighting is gated by CanLeaveCamp too, so if leaving becomes disallowed while hovered,
    /// the highlight stays until a later exit while leaving is allowed.
    /// </summary>
    private void OnExit()
    {
        if (CampController.CanLeaveCamp())
        {
            UnhoverBuilding();
        }
    }

    #endregion
}
