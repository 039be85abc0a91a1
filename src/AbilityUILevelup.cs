/*
 * Shows one ability choice on the level-up screen. Setup fills in the name, icon, localized
 * description and power cost from the ability's game-design data card, and clears any highlight.
 * Pointer enter and UI selection both show the glow and scale the visual to 1.1; pointer exit and
 * deselection undo that. SelectAbility passes the stored ability back to LevelingUI and plays the
 * button sound. Setup must run first, because both the ability and the reaction flag come from it.
 */
using Nest.Core.Domain.Data;
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static UntamedTactics.Domain.Ability.Attr;
using Ability = UntamedTactics.Overworld.Domain.GameDesign.Battle.AbilityData;

public class AbilityUILevelup : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
    public GameDesignDataCard GameDesign;
    public TextMeshProUGUI Name;
    public TextMeshProUGUI Description;
    public TextMeshProUGUI Cost;
    public GameObject PowerCostObject;
    public Ability Ability;
    public GameObject GlowObject;
    public GameObject VisualObject;
    public LevelingUI LevelingUI;
    public Image Icon;
    private bool isReaction;

    public Button button;

    /// <summary>
    /// Call this before the card is shown. The reaction flag set here also decides which LevelingUI
    /// method SelectAbility calls later.
    /// </summary>
    public void Setup(Ability ability, bool isReaction = false)
    {
        Ability = ability;

        this.isReaction = isReaction;
        var dataCard = GameDesign.GetDataCard(ability.Name);
        Name.text = dataCard.LocalizedDisplayName;
        
        var rpCost = ability.ValueOf<int>(global::UntamedTactics.Domain.Ability.Attr.Cost.ToString());
        
        // A negative cost is shown as 0. For example, a stored cost of -1 displays "0", and the
        // ability's own value is left unchanged.
        Cost.text = $"{(rpCost>=0 ? rpCost : 0)}";

        Icon.sprite = dataCard.Sprite;

        // Reaction abilities hide the power cost display completely.
        PowerCostObject.SetActive(!isReaction);
        
        Description.text = dataCard.GetFormattedLocalisedDescription(1);

        // Glow and visual are optional, so each is checked before use. Resetting them here clears
        // a highlight left over from an earlier use of this card.
        if(GlowObject)
            GlowObject.SetActive(false);
        if(VisualObject)
            VisualObject.transform.localScale = Vector3.one;
    }

    public void SelectAbility()
    {
        if (isReaction)
        {
            LevelingUI.SelectReactionAbility(Ability);
        }
        else
        {
            LevelingUI.SelectLevelupAbility(Ability);
        }
        SoundController.Instance.PlayEffect(SoundController.Instance.PressButtonSound);
    }
    
    
    public void OnPointerEnter(PointerEventData eventData) 
    {
        if(GlowObject)
            GlowObject.SetActive(true);
        if(VisualObject)
            VisualObject.transform.localScale = Vector3.one * 1.1f;
    }
    
    public void OnSelect(BaseEventData eventData)
    {
        if(GlowObject)
            GlowObject.SetActive(true);
        if(VisualObject)
            VisualObject.transform.localScale = Vector3.one * 1.1f;
    }
    
    public void OnPointerExit(PointerEventData eventData) 
    {
        if(GlowObject)
            GlowObject.SetActive(false);
        if(VisualObject)
            VisualObject.transform.localScale = Vector3.one; 
    }
    
    public void OnDeselect(BaseEventData eventData)
    {
        if(GlowObject)
            GlowObject.SetActive(false);
        if(VisualObject)
            VisualObject.transform.localScale = Vector3.one; 
    }
}
