/*
 * Turns the camp area of the map into a hoverable, clickable region that opens the stronghold.
 * Interactable gates every hover, unhover and click handler, and SetCamp switches it on or off
 * together with the quest marker. Pointer and selection events share HoverRegion and
 * UnhoverRegion, which toggle the info panel and the highlight. A press disables the region again
 * and moves the overworld camera to the Camera transform. It then fires StrongholdButton's
 * onClick, so the stronghold opens through whatever listeners that button has.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UntamedTactics.Overworld.Domain.GameDesign;

public class CampRegion : MonoBehaviour, IPointerEnterHandler, IPointerClickHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
    public MapController MapController;

    public GameObject Visual;
    public GameObject Highlight;
    public Button button;
    public Button StrongholdButton;
    /// <summary>
    /// True only after SetCamp(true); while it is false, hovering, selecting and clicking do
    /// nothing.
    /// </summary>
    public bool Interactable;
    public GameObject QuestMarker;

    public TextMeshProUGUI RegionInfoTitle;
    public TextMeshProUGUI RegionInfoText;
    public GameObject InfoObject;

    public Transform Camera;
    public Transform PartyStartingPos;

    [Header("Sound")]
    public AudioClip SoundHover;
    public AudioClip SoundClick;

    public void HighlightCamp()
    {
    }

    private void HoverRegion()
    {
        RegionInfoTitle.text = "<b>"+LocalizationHandler.Localize("Camp")+"</b>";
        // A null localization result becomes an empty string.
        RegionInfoText.text = LocalizationHandler.Localize("A place to rest your feet, meet your friends and spend your hard-earned Gold.") ?? "";
        InfoObject.SetActive(true);
        Highlight.SetActive(true);
        SoundController.Instance?.PlayEffect(SoundHover, 0.5f);


        // Only the session's controller setting is checked here, not whether a controller is
        // currently active.
        if (MapController.SessionController.UsesController)
        {
            MapController.navigationController.ShowCurrentSellected(RegionInfoTitle.text);
        }
    }

    public void UnhoverRegion()
    {
        InfoObject.SetActive(false);
        Highlight.SetActive(false);
    }

    public void SetCamp(bool status)
    {
        Interactable = status;
        Highlight.SetActive(false);
        QuestMarker.SetActive(status);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        ButtonPressed();
    }

    public void ButtonPressed()
    {
        if (Interactable)
        {
            // Clearing Interactable first makes the press one-shot: later clicks are ignored until
            // SetCamp(true) is called again.
            SetCamp(false);
            UnhoverRegion();

            Highlight.SetActive(false);
            SoundController.Instance?.PlayEffect(SoundClick);
            OverworldCamera.Instance.CameraToRegion(Camera);
            StrongholdButton.onClick.Invoke();
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (Interactable)
        {
            HoverRegion();
        }
    }

    public void OnSelect(BaseEventData eventData)
    {
        if (Interactable)
        {
            HoverRegion();
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (Interactable)
        {
            UnhoverRegion();
        }
    }

    public void OnDeselect(BaseEventData eventData)
    {
        if (Interactable)
        {
            UnhoverRegion();
        }
    }
}
