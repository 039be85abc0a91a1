/*
 * Makes a boss marker on the map respond to both mouse and controller focus, and starts the boss
 * fight when it is clicked. Pointer enter and select both go through OnHover, and pointer exit and
 * deselect both go through ExitHover. Mouse and controller users therefore get the same tooltip,
 * hover sound and animator Hover flag. ButtonClick shows the burst particles and plays the click
 * sound before handing control to MapController.StartBossBattle.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.Camp;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;
using UnityEngine.EventSystems;

public class BossEncounterMapVisual : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
    public GameDesignDataCard GameDesign;
    public MapController MapController;

    [Header("Object")]
    public Image Image;
    public Image Glow;
    public Image Background;
    public GameObject Visual;


    public Button button;
    public Animator anim;


    [Header("Sound")]
    public AudioClip SoundHover;
    public AudioClip SoundClick;

    [Header("Description Card")]
    public LocalisationDataCard descriptionCard;

    public GameObject ParticlesBoom;

    public void ButtonClick()
    {
        ParticlesBoom.SetActive(true);
        SoundController.Instance.PlayEffect(SoundClick);

        MapController.StartBossBattle();
    }

    public virtual void OnPointerEnter(PointerEventData eventData)
    {
        OnHover();
    }

    public void OnSelect(BaseEventData eventData)
    {
        OnHover();
    }

    void OnHover()
    {
        if (CharacterUI.Instance.Tooltip)
        {
            // The description card supplies both the bold title and the tooltip body; a null
            // description becomes an empty string.
            CharacterUI.Instance.Tooltip.SetupTooltip("<b>" + descriptionCard.LocalizedDisplayName + "</b>", descriptionCard.LocalizedDescription ?? "");
        }

        SoundController.Instance.PlayEffect(SoundHover, 0.5f);
        anim.SetBool("Hover", true);

        // The second, anchored tooltip and the selection label appear only when the session is set
        // up for a controller and the controller is the active input, so mouse users see only the
        // CharacterUI tooltip.
        if (MapController.SessionController.UsesController && PersistentInputManager.IsControllerActive)
        {
            MapController.navigationController.SetupTooltip(transform, "<b>" + descriptionCard.LocalizedDisplayName + "</b>", descriptionCard.LocalizedDescription ?? "");
            MapController.navigationController.ShowCurrentSellected(descriptionCard.LocalizedDisplayName);
        }
    }

    public virtual void OnPointerExit(PointerEventData eventData)
    {
        ExitHover();
    }

    public void OnDeselect(BaseEventData eventData)
    {
        ExitHover();
    }

    private void ExitHover()
    {
        if (CharacterUI.Instance.Tooltip)
        {
            CharacterUI.Instance.Tooltip.ResetTooltip();
        }
        anim.SetBool("Hover", false);
    }
}
