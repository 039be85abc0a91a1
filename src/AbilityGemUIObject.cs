/*
 * Shows one ability as a slot that can receive a gem on the gem looting screen, and passes pointer
 * and selection events on to the shared GemLootingUI. SetupAbilityGemUIObject must run first: it
 * stores the ability, the hero and whether gemming is allowed, and fills in the name, frame,
 * background and gem sprites. Hovering or selecting builds a before/after pair of the ability,
 * using the looting screen's current gem, and asks the shared CardUpgradeTooltip to show them.
 * Leaving or deselecting hides the tooltip, and clicking hands this object to GemLootingUI. Every
 * interaction does nothing when canBeGemmed is false.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using TMPro;


using Nest.Core;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.Battle;




public class AbilityGemUIObject : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
    public GameDesignDataCard GameDesign;

    public AbilityData Ability;
    public int HeroId;
    public TextMeshProUGUI Name;
    public Image GemImage;
    public GameObject Highlight;
    public Sprite GemSlotEmptyImage;

    public Button button;

    public GemLootingUI GemLootingUI;

    public Image Frame;
    public Sprite[] Frames;

    public Image Background;
    public Sprite[] Backgrounds;

    /// <summary>
    /// Set only by SetupAbilityGemUIObject; every event handler below returns early when it is
    /// false.
    /// </summary>
    public bool canBeGemmed { get; private set; }

    #region Setup
    public void SetupAbilityGemUIObject(AbilityData ability, int heroId, int characterNr, bool canBeGemmed = true)
    {
        this.Ability = ability;
        this.HeroId = heroId;
        this.canBeGemmed = canBeGemmed;

        Name.text = GameDesign.GetDataCard(ability.Name).LocalizedDisplayName;

        // characterNr indexes both Frames and Backgrounds, so it must be a valid index in each
        // array.
        Frame.sprite = Frames[characterNr];
        Background.sprite = Backgrounds[characterNr];

        // A slot that can take a gem shows its highlight and a white gem image; the name turns
        // yellow if the slot already holds a gem. A slot that cannot take a gem hides the
        // highlight and greys out both the name and the gem image, but still shows any gem it has.
        if (this.canBeGemmed)
        {
            Highlight.SetActive(true);

            if (!string.IsNullOrEmpty(ability.Gem))
            {
                GemImage.sprite = GameDesign.GetSprite(ability.Gem);
                GemImage.color = Color.white;

                Name.color = Color.yellow;
            }
            else
            {
                GemImage.sprite = GemSlotEmptyImage;
                GemImage.color = Color.white;

                Name.color = Color.white;
            }
        }
        else
        {
            Highlight.SetActive(false);

            Name.color = Color.gray;
            GemImage.color = Color.gray;

            if (!string.IsNullOrEmpty(ability.Gem))
            {
                GemImage.sprite = GameDesign.GetSprite(ability.Gem);
            }
            else
            {
                GemImage.sprite = GemSlotEmptyImage;
            }
        }
    }
    #endregion


    #region Pointer Interfaces
    public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
    {
        OnHover();
    }

    public void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
    {
        // Only a slot that can be gemmed ever starts the tooltip, so other slots have nothing to
        // hide.
        if (!canBeGemmed)
        {
            return;
        }

        if (GemLootingUI.CardUpgradeTooltip != null)
        {
            GemLootingUI.CardUpgradeTooltip.ResetTooltip();
        }
    }

    public void OnSelect(BaseEventData eventData)
    {
        OnHover();
    }

    void OnHover()
    {
        if (!canBeGemmed)
        {
            return;
        }

        // The tooltip compares the stored ability with the value returned by Clone; only the
        // latter is given the current gem's name. If no gem is selected, both sides show the same
        // gem.
        AbilityData ability = Ability;
        AbilityData abilityAfter = Ability.Clone as AbilityData;

        if (GemLootingUI.CurrentGem != null)
        {
            abilityAfter.Gem = GemLootingUI.CurrentGem.Name;
        }

        if (GemLootingUI.CardUpgradeTooltip != null)
        {
            // The hover timer is started only while the tooltip component is active, so an
            // inactive tooltip gets no coroutine.
            if (GemLootingUI.CardUpgradeTooltip.isActiveAndEnabled)
            {
                GemLootingUI.CardUpgradeTooltip.SetupCardUpgradeTooltip(ability, abilityAfter);
            }
        }
    }

    public void OnDeselect(BaseEventData eventData)
    {
        if (!canBeGemmed)
        {
            return;
        }

        if (GemLootingUI.CardUpgradeTooltip != null)
        {
            GemLootingUI.CardUpgradeTooltip.ResetTooltip();
        }
    }
    #endregion

    #region Button
    public void Select()
    {
        if (!canBeGemmed)
        {
            return;
        }

        // GemLootingUI receives this whole object, so it can read Ability and HeroId from it.
        GemLootingUI.SelectAbilityToAssignGem(this);

        if (GemLootingUI.CardUpgradeTooltip != null)
        {
            GemLootingUI.CardUpgradeTooltip.ResetTooltip();
        }

        SoundController.Instance.PlayEffect(SoundController.Instance.PressButtonSound, 1);
    }
    #endregion
}
