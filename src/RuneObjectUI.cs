/*
 * Draws one rune slot in one of three states (filled, empty or locked) and shows a tooltip for it
 * on mouse hover or controller selection. SetupRuneObject stores the rarity colour and the level-1
 * description that OnHover later puts into the tooltip. The locked state is marked by isLocked and
 * the empty state by an empty Name text. Pointer exit and deselect both clear the tooltip and the
 * highlight.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;
using General.Colors;
using TMPro;
public class RuneObjectUI : MonoBehaviour 
    , IPointerEnterHandler
    , IPointerExitHandler
    , ISelectHandler
    , IDeselectHandler
{
    public Image Image;
    public TextMeshProUGUI Name;
    /// <summary>
    /// Only SetupRuneObject fills this, and only OnHover reads it; SetEmpty and SetLocked leave the
    /// previous value in place.
    /// </summary>
    private string descriptionText;
    public GameObject Background;
    public Tooltip Tooltip;
    public SessionController SessionController;
    private string color;
    public bool isLocked = false;
    public Button button;
    public void SetupRuneObject(Rune rune)
    {
        if (rune == null)
        {
            SetEmpty();
            return;
        }
        isLocked = false;
        if (Image != null)
        {
            Image.sprite = SessionController.GetSprite(rune.Name);
            Image.gameObject.SetActive(true);
            // The image is turned back off when no sprite is found for the rune's name, so a
            // missing sprite shows nothing instead of an empty image.
            if (Image.sprite == null) Image.gameObject.SetActive(false);
        }

        DataCard dataCard = SessionController.GetDataCard(rune.Name);
        color = CharacterUI.GetRarityColor(rune.Rarity);
        descriptionText = dataCard.GetFormattedLocalisedDescriptionNoRange(1);
        Name.text = "<color=" + color + ">" + dataCard.LocalizedDisplayName + "</color>";
    }
    public void SetEmpty()
    {
        Name.text = "";
        isLocked = false;
        if (Image) Image.gameObject.SetActive(false);
    }
    public void SetLocked()
    {
        Name.text = "<color=" + Colors.GetHexCode(Colors.Red) + ">" + LocalizationHandler.Localize("Locked") + "</color>";
        isLocked = true;
        if (Image) Image.gameObject.SetActive(false);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        OnHover();
    }

    public void OnSelect(BaseEventData eventData)
    {
        OnHover();
    }
    private void OnHover()
    {
        // Cases in order: a filled slot shows its name and description, a locked slot shows a
        // fixed upgrade hint, and an empty slot only gets the highlight, and only while a
        // controller is active. With no Tooltip assigned, the first two cases are skipped.
        if (Tooltip && Name.text != "" && !isLocked)
        {
            Background.SetActive(true);
            string textToShow = "<color=" + color + ">" + Name.text + "</color>" + "\n" + "<color=green>" + descriptionText + "</color>";
            Tooltip.SetupFlavorTooltip(textToShow);
        }
        else if (Tooltip && isLocked)
        {
            Background.SetActive(true);
            string textToShow = "Purchase an Upgrade at the Wall of Wisdom access additional Rune slots.";
            Tooltip.SetupFlavorTooltip(textToShow);
        }
        else if (PersistentInputManager.IsControllerActive)
        {
            Background.SetActive(true);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (Tooltip)
        {
            Tooltip.ResetTooltip();
        }
        Background.SetActive(false);
    }
    public void OnDeselect(BaseEventData eventData)
    {
        if (Tooltip)
        {
            Tooltip.ResetTooltip();
        }
        Background.SetActive(false);
    }
}
