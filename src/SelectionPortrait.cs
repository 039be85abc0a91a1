/*
 * Drives one hero portrait on a character selection screen. Pointer enter and UI select both run
 * the hover path, and pointer exit and UI deselect both run the exit path. A button press selects
 * the hero once and reports it to CharacterSelection, which also receives hovers. SetupPortrait
 * must run first, because it decides whether the portrait is disabled; a disabled portrait ignores
 * hover and presses.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SelectionPortrait : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{

    public int CurrentPosition = 999;

    public HeroDataCard Hero;

    public GameObject VisualObject;

    public CharacterSelection CharacterSelection;

    public Image Image;

    public Button button;

    public GameObject HighlightedBackground;

    public GameObject SelectedBackground;

    public GameObject LockedImageObject;

    public GameObject ControllerPreviewVisual;
    
    /// <summary>
    /// A press sets this flag and only DeselectPortrait clears it, so repeated presses do nothing
    /// until then.
    /// </summary>
    private bool hasBeenSelected = false;
    
    private bool isDisabled = false;

    public AudioClip HoverSound;
    public AudioClip SelectSound;

    public bool IsLocked;
    
    public Image Frame;
    
    public GameObject FrameHoverObject;

    public Sprite FrameSelected;
    public Sprite FrameNeutral;
    
    public void SetupPortrait()
    {
        Frame.sprite = FrameNeutral;
        // A slot without a hero is hidden and disabled.
        if (Hero == null)
        {
            VisualObject.SetActive(false);
            isDisabled = true;
            Image.enabled = false;
        }
        else
        {
            Image.sprite = Hero.Portrait;
            LockedImageObject.SetActive(false);
        }

        if (IsLocked)
        {
            isDisabled = true;
            Image.sprite = Hero.Portrait;
            Image.color = Color.gray;
            LockedImageObject.SetActive(true);
            if (ControllerPreviewVisual)
            {
                ControllerPreviewVisual.SetActive(false);
            }
        }
    }

    public void DeselectPortrait()
    {
        hasBeenSelected = false;
        Frame.sprite = FrameNeutral;
        SelectedBackground.SetActive(false);
        if (ControllerPreviewVisual)
        {
            ControllerPreviewVisual.SetActive(false);
        }
    }

    public void OnButtonPress()
    {
        if (isDisabled || hasBeenSelected)
        {
            return;
        }

        hasBeenSelected = true;
        Frame.sprite = FrameSelected;
        // Narration plays only when the hero has one.
        if(this.Hero.CharacterSelectionNarration!=null)
            SoundController.Instance.PlayVoiceTrack(this.Hero.CharacterSelectionNarration, 1f);
        SelectedBackground.SetActive(true);
        // Passes this portrait along with the hero, so CharacterSelection receives both.
        CharacterSelection.SelectCharacter(Hero, this);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        OnHover();
    }

    public void OnSelect(BaseEventData eventData)
    {
        OnHover();
    }
    
    public void OnHover()
    {
        if (isDisabled)
        {
            return;
        }

        SoundController.Instance.PlayEffect(HoverSound, 1f);
        FrameHoverObject.SetActive(true);
        HighlightedBackground.SetActive(true);
        if (ControllerPreviewVisual)
        {
            ControllerPreviewVisual.SetActive(true);
        }
        // Hovering loads the hero into CharacterSelection, with null as the second argument.
        CharacterSelection.LoadCharacterSelection(Hero, null);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        ExitHover();
    }

    public void OnDeselect(BaseEventData eventData)
    {
        ExitHover();
    }
    
    public void ExitHover()
    {
        if (isDisabled)
        {
            return;
        }

        // Leaves SelectedBackground and the frame sprite unchanged, so a selected portrait stays
        // marked after the pointer leaves.
        FrameHoverObject.SetActive(false);
        HighlightedBackground.SetActive(false);
        if (ControllerPreviewVisual)
        {
            ControllerPreviewVisual.SetActive(false);
        }
    }
}
