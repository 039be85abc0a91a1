/*
 * Fills an ability card from an AbilityData and its design data card, then drives its tooltip and
 * glow while it is pointed at or selected. SetupAbilityObject takes the icon, name and description
 * from the ability's card, layers any gem on top, and then either shows the scroll look or the
 * power cost. The AbilityDataCard overloads unwrap the card and call it, and the reaction overload
 * first marks the widget so the cost is left alone. SetEmpty and SetLocked blank the card instead.
 * Setup stores the description that OnHover later shows in the tooltip.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Coffee.UIEffects;
using UntamedTactics.Overworld.Domain.GameDesign.Battle;
using General.Colors;
using UnityEngine.EventSystems;
using Ability = UntamedTactics.Domain.Ability;

public class AbilityObjectUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{

    public GameDesignDataCard GameDesign;
    public Image Icon;
    public GameObject Background;
    public Image CardFrame;
    public TextMeshProUGUI Name;
    public GameObject ChargeObject;
    public TextMeshProUGUI Charges;
    public TextMeshProUGUI Description;
    public TextMeshProUGUI TextCost;
    public Button button;
    public GameObject PowerCostObject;
    public string FlavorText;
    public GameObject Glow;

    private AbilityData ability;
    public Image IconGem;
    public Tooltip Tooltip;
    public AudioClip HoverSound;
    public bool isScroll = false;
    /// <summary>
    /// Once SetupAbilityObjectReaction sets this, setup skips the power cost branch for this
    /// widget.
    /// </summary>
    private bool isReaction = false;
    private Hero character;

    /// <summary>
    /// Built during setup, including any gem text, and reused as the tooltip body on hover.
    /// </summary>
    private string DescriptionText;

    public bool isLocked;

    /// <summary>
    /// Any switch of input device clears the glow and tooltip so a highlight from one device does
    /// not stay after the other takes over. OnDisable removes the handler.
    /// </summary>
    private void OnEnable() {
        PersistentInputManager.onControllerChange += exitHoverControllerSwitching;
    }

    private void OnDisable() {
        PersistentInputManager.onControllerChange -= exitHoverControllerSwitching;
    }

    public void SetEmpty() {
        // OnHover checks for an empty name, so blank slots get no ability tooltip.
        Name.text = "";
        isLocked = false;
        if (Icon) {
            Icon.gameObject.SetActive(false);
        }
        if (PowerCostObject) {
            PowerCostObject.SetActive(false);
        }
    }

    public void SetLocked() {
        isLocked = true;
        Name.text = "<color="+Colors.GetHexCode(Colors.Red) + ">" + LocalizationHandler.Localize("Locked") +"</color>";
        if (Icon) {
            Icon.gameObject.SetActive(false);
        }

        if (PowerCostObject) {
            PowerCostObject.SetActive(false);
        }
    }

    /// <summary>
    /// Sets up an AbilityObjectUI.  This is our ability card.  We do not need a hero as that is implied by the ability.  Better to show all abilities available to every Character.
    /// </summary>
    public void SetupAbilityObject(AbilityData ability, Hero newCharacter = null) 
    {
        isLocked = false;
        this.ability = ability;
        // A null hero keeps whatever hero an earlier setup stored.
        if (newCharacter != null) {
            character = newCharacter;
        }
        DataCard dataCard = GameDesign.GetDataCard( ability.Name );
        if (Icon != null) {
            Icon.gameObject.SetActive(true);
            Icon.sprite = dataCard.Sprite;
        }
        Name.text = dataCard.LocalizedDisplayName;
        string desc = GameDesign.GetDataCard( ability.Name ).GetFormattedLocalisedDescription(1);

        if ( !string.IsNullOrEmpty(ability.Gem) ) {
            DataCard gemData = GameDesign.GetDataCard( ability.Gem );
            // When Gem names a card that is missing or not a GemDataCard, nothing here runs, so
            // the name keeps its colour from any earlier setup.
            if ( gemData != null ) {
                if ( gemData is GemDataCard card ) {
                    // Yellow text for gem name.
                    Name.color = Color.yellow;
                    
                    // Gem description in green.
                    desc += "\n<color=green>" + card.GetFormattedLocalisedDescriptionNoRange(1) + "</color>";
               
                    Sprite gemSprite = gemData.Sprite;

                    // Without a separate gem image the gem sprite replaces the main icon, and only
                    // the scroll branch below puts the ability sprite back.
                    if( IconGem != null ) {
                        IconGem.sprite = gemSprite;
                        IconGem.gameObject.SetActive( true );
                    } else {
                        Icon.sprite = gemSprite;
                        Icon.gameObject.SetActive( true );                        
                    }
                }
            }
        } else {
            Name.color = Color.white;

            if( IconGem != null ) {
                IconGem.gameObject.SetActive( false );
            } else {
                Icon.sprite = dataCard.Sprite;
            }
        }

        // An attribute value of 1 marks a scroll. Scrolls override the gem look: the name turns
        // white, the ability sprite goes back on the main icon, and no power cost is shown.
        if ( ability.ValueOf<int>(Ability.Attr.Scroll.ToString() ) == 1 ) {
            isScroll = true;
            Name.color = Color.white;
            Icon.sprite = dataCard.Sprite;
            Icon.gameObject.SetActive(true);

            if (PowerCostObject != null) {
                PowerCostObject.SetActive(false);
            }
        } else if( !isReaction ) {
            int cost = ability.ValueOf<int>( Ability.Attr.PowerCost.ToString() );
            // Negative costs display as 0. A cost of -2 shows "0" and a cost of 3 shows "3".
            TextCost.text = cost >= 0 ? string.Format("{0}", cost ) : "0";

            if (PowerCostObject != null) {
                PowerCostObject.SetActive(true);
            }

        } 
        if ( Description != null ) {
            Description.text = desc;
        }

        DescriptionText = desc;
    }

    public void SetupAbilityObject(AbilityDataCard ability, Hero character) {
        SetupAbilityObject(ability.DataObject as AbilityData, character);
    }

    public void SetupAbilityObjectReaction(AbilityDataCard ability, Hero character) {
        isReaction = true;
        SetupAbilityObject(ability.DataObject as AbilityData, character);
    }
    public void OnPointerEnter(PointerEventData eventData) {
        OnHover();
    }

    public void OnSelect(BaseEventData eventData) {
        OnHover();
    }

    public void OnPointerExit(PointerEventData eventData) {
        OnExitHover();
    }

    public void OnDeselect(BaseEventData eventData) {
        OnExitHover();
    }

    public void OnHover() {
        // There are three cases. A named, unlocked card gets the ability tooltip, the glow and the
        // hover sound. A locked card shows its background and the upgrade-required text. Otherwise
        // a controller user still gets the glow, and empty slots under a mouse get nothing.
        if (Tooltip && Tooltip.isActiveAndEnabled && Name.text != "" && !isLocked) {
            Tooltip.SetupAbilityTooltip(ability, GameDesign.GetDataCard( ability.Name ).LocalizedDisplayName, DescriptionText);
            if(Glow) {
                Glow.SetActive(true);
            }
            SoundController.Instance?.PlayEffect(HoverSound, 0.5f);
        } else if (Tooltip && Tooltip.isActiveAndEnabled && isLocked) {

            if(Background) {
                Background.SetActive(true);
            }

            // A null localisation result falls back to empty tooltip text.
            string text = LocalizationHandler.Localize("upgradeRequired") ?? "";
            Tooltip.SetupFlavorTooltip(text);
        } else if (PersistentInputManager.IsControllerActive) {
            if (Glow) {
                Glow.SetActive(true);
            }
        }
    }

    public void OnExitHover() {
        if (Tooltip && Tooltip.isActiveAndEnabled) {
            Tooltip.ResetTooltip();
        }
        // The glow is cleared even without an active tooltip, which undoes the controller-only
        // branch of OnHover.
        if(Glow) {
            Glow.SetActive(false);
        }
    }

    private void exitHoverControllerSwitching(bool controlerActive) {
        OnExitHover();
    }
}
