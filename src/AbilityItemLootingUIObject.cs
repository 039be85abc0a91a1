/*
 * A slot in the item loot screen that shows the ability carried by one item, or an empty
 * placeholder. SetupAbilityObject fills the name, icon, rarity and description from the item and
 * the game-design data cards, then swaps the empty-slot object for the visual; ClearSlot swaps
 * them back. A click goes through SelectAbility, which hands the slot to ItemLootingUI. The
 * pointer and selection handlers toggle BackgroundObject as a highlight. In preview mode the slot
 * is display-only, and those handlers do nothing.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UntamedTactics.Overworld.Domain.GameDesign.Battle;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;

public class AbilityItemLootingUIObject : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
    /// <summary>
    /// When true, selection and the hover and select handlers return early, and SetupAbilityObject
    /// turns the background on instead.
    /// </summary>
    public bool isPreview;

    public GameDesignDataCard GameDesign;

    public Image Icon;
    public Image CardFrame;
    public TextMeshProUGUI Name;
    public TextMeshProUGUI Description;
    public TextMeshProUGUI RarityText;

    public AbilityData Ability;
    public Item Item;

    public int CharacterId;

    public GameObject BackgroundObject;
    public GameObject EmptySlotObject;
    public GameObject VisualObject;

    public ItemLootingUI ItemLootingUI;

    [Header("General Description")]
    public TextMeshProUGUI DescriptionText;
    public LocalisationDataCard DescriptionLocalisationCard;
    
    void Start()
    {
        DescriptionText.text = DescriptionLocalisationCard.LocalizedDescription;
    }

    /// <summary>
    /// Keeps the character id even when emptied, so ItemLootingUI can still tell which hero the
    /// slot belongs to.
    /// </summary>
    public void ClearSlot(int id)
    {
        CharacterId = id;
        
        Item = null;
        Name.text = "";
        
        VisualObject.SetActive(false);
        EmptySlotObject.SetActive(true);
        
        DescriptionText.text = DescriptionLocalisationCard.LocalizedDescription;
    }

    public void SetupAbilityObject(Item item, int id)
    {
        // A null item returns before anything is touched, so the slot keeps its previous contents
        // and CharacterId.
        if(item is null)
        {
            return;
        }

        CharacterId = id;
        
        Item = item;
        Ability = item.AbilityData;
        
        // The ability's data card supplies the name and description, while the item's card
        // supplies the sprite.
        var dataCard = GameDesign.GetDataCard(Ability.Name);
        
        var itemDataCard = GameDesign.GetDataCard(item.Name) as ItemDataCard;
        
        Name.text = dataCard.LocalizedDisplayName ?? "";
        
        Icon.sprite = itemDataCard.Sprite;

        RarityText.text = ItemLootingUI.SetRarityTextColor(item.Rarity);
        
        Description.text = dataCard.GetFormattedLocalisedDescription(1);

        // Preview slots never receive hover highlighting, so the background is shown once here and
        // stays on.
        if (isPreview && BackgroundObject)
        {
            BackgroundObject.SetActive(true);
        }

        VisualObject.SetActive(true);
        EmptySlotObject.SetActive(false);
    }
    
    public void SelectAbility()
    {
        // After the loot screen reports HasLooted, clicks are ignored, which blocks a second pick.
        if (isPreview || ItemLootingUI.HasLooted)
            return;
        
        ItemLootingUI.SelectItemToAssign(this);
        
        SoundController.Instance.PlayEffect(SoundController.Instance.PressButtonSound);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (isPreview)
            return;
        if (BackgroundObject)
        {
            BackgroundObject.SetActive(true);
        }
    }
    
    public void OnSelect(BaseEventData eventData)
    {
        if (isPreview)
            return;
        if (BackgroundObject)
        {
            BackgroundObject.SetActive(true);
        }
    }
    
    public void OnPointerExit(PointerEventData eventData)
    {
        // With a controller active, the highlight should follow selection rather than the pointer,
        // so only OnDeselect turns it off.
        if (isPreview || PersistentInputManager.IsControllerActive)
            return;
        if (BackgroundObject)
        {
            BackgroundObject.SetActive(false);
        }
    }
    
    public void OnDeselect(BaseEventData eventData)
    {
        if (isPreview)
            return;
        if (BackgroundObject)
        {
            BackgroundObject.SetActive(false);
        }
    }
    
}
