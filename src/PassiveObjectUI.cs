/*
 * Shows one passive effect as a name label, with its name and description shown in a shared
 * tooltip on hover. SetupPassiveObject looks up the effect's data card by name and caches its
 * description; SetEmpty blanks the name, which the hover handlers treat as no passive.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UntamedTactics.Overworld.Domain.GameDesign.Battle;

public class PassiveObjectUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public GameDesignDataCard GameDesign;
    
    public Image Image;
    public TextMeshProUGUI Name;

    private string descriptionText;

    private string flavorText;
    
    public GameObject Background;
    
    public Tooltip Tooltip;

    public void SetEmpty()
    {
        Name.text = "";
    }
    
    public void SetupPassiveObject(CompositeEffectData passive)
    {
        DataCard d = GameDesign.GetDataCard(passive.Name);
        Name.text = d.LocalizedDisplayName;
        descriptionText = d.GetFormattedLocalisedDescriptionNoRange(1);
    }
    
    public void OnPointerEnter(PointerEventData eventData)
    {
        // An empty name marks an unset passive, so hovering it shows no background and no tooltip.
        if (!Tooltip || Name.text == "")
        {
            return;
        }

        Background.SetActive(true);
        // The tooltip text puts the name on the first line and the cached description below it.
        Tooltip.SetupFlavorTooltip(Name.text + "\n" + descriptionText);
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        if (!Tooltip || Name.text == "")
        {
            return;
        }
        
        Background.SetActive(false);
        Tooltip.ResetTooltip();
    }
}
