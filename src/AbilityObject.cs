/*
 * A Unity UI button for one ability in a unit's action bar. It holds that ability's data, picks
 * icon, frame and background sprites by ability kind, builds the localized name, power cost and
 * description text, and drives hover, targeting and play. SetCardData, or one of the
 * Escape/Interact/Parley setters, must run first: they fill AbilityData and character, which
 * UpdateUI, Select, CardIsPlayable and the description builders read. A click goes TryPlayCard,
 * then TargetCard, which invokes the external Callback and highlights tiles. PlayCard later
 * charges the power cost and retires the button. It shares the visualizer's TileHandler
 * current-ability fields and the InformationVisualizer previews with other code.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using System.Linq;
using Nest.Core.Domain.Messages;
using UntamedTactics;
using UntamedTactics.Domain;
using Nest.Core.Domain;
using Nest.Core.Domain.Data;
using UntamedTactics.Overworld.Domain.GameDesign;
using General.Colors;
using UntamedTactics.Domain.Unit;
using UntamedTactics.Domain.Ability;
using TMPro;
using Coffee.UIEffects;
using UnityEngine.SceneManagement;
using Ability = UntamedTactics.Domain.Ability;

public class AbilityObject : MonoBehaviour
{
    /// <summary>
    /// When true, TryPlayCard ignores clicks even if IsPlayable is set.
    /// </summary>
    public bool isDisabled = false;

    /// <summary>
    /// Null until a setter runs; UpdateUI and OrderNr treat null as "no card yet" and bail out or
    /// sort it to a fixed slot.
    /// </summary>
    public AbilityData AbilityData = null;

    public GameDesignDataCard GameDesign;
    public AbilityObjectInteraction CardInteraction;

    public bool IsPlayable = false;
    /// <summary>
    /// When null, Select still shows the text and power preview but returns before highlighting any
    /// tiles; ClearCallback resets it after a play.
    /// </summary>
    public PlayerActionData ActionData = null;
    /// <summary>
    /// Invoked by TargetCard on a valid click; while null a click does nothing beyond the playable
    /// check.
    /// </summary>
    public Action Callback = null;

    [Header("Ability Visuals")]
    public AbilityType AbilityType;
    public Sprite[] FrameSprites;
    public Sprite[] FrameSpritesSmall;
    /// <summary>
    /// Set by SetCardData to a random entry of FrameSprites or FrameSpritesSmall, so two buttons
    /// for the same ability can show different frames.
    /// </summary>
    Sprite selectedFrame;
    public Image Background;
    public Sprite BackgroundNormal;
    public Sprite BackgroundHover;
    public Sprite BackgroundNormalSmall;
    public Sprite BackgroundHoverSmall;
    public Image AbilityFrame;
    public Image AbilityIcon;
    public Sprite ParleySprite;
    public Sprite InteractSprite;
    public Sprite ItemSprite;
    public Sprite EscapeSprite;
    public GameObject PowerObject;
    public GameObject VisualObject;

    public string AbilityObjectName;
    public string AbilityObjectNameLocalized;

    public TextMeshProUGUI TextName;
    /// <summary>
    /// A plain string rather than a text component; UpdateUI and the Escape/Parley/Interact
    /// builders overwrite it with the finished rich-text description.
    /// </summary>
    public string TextDescription;
    public TextMeshProUGUI TextCost;

    public AudioClip SoundMouseover;
    public AudioClip SoundActivate;
    public AudioClip SoundAppear;

    public Animator Anim;
    public TileHandler TileHandler;

    public UTVisualizer UTVisualizer;

    public HeroVisualizer character;
    private DataCard dataCard = null;
    /// <summary>
    /// Filled by GetBuffKeyDescription with one name-plus-description block per applied or self
    /// effect, and cleared at the start of each rebuild.
    /// </summary>
    public List<string> StatusEffectFullText = new List<string>();

    /// <summary>
    /// Backing store for AvailableTargets; the setter copies into this same instance rather than
    /// replacing it.
    /// </summary>
    private readonly List<int> availableTargets = new List<int>();
    public List<int> AvailableTargets
    {
        // An empty list is returned as the backing list itself. A self-centred area ability treats
        // the first stored tile as the centre and expands it with GetSquareRange; for example
        // targets [42] with AreaRange 2 give every tile within the square of radius 2 around 42.
        // Any other ability gets a fresh copy of the stored tiles.
        get
        {
            int aoe_radius = 0;
            if (AbilityData.HasAttribute(Ability.Attr.AreaRange.ToString()))
            {
                aoe_radius = AbilityData.GetValue<int>(Ability.Attr.AreaRange.ToString());
            }

            if (availableTargets.Count() == 0)
            {
                return availableTargets;
            }
            else
            {
                if (AbilityData.IsSelfAoE)
                {
                    return this.UTVisualizer.GameHost.GameAPI.GetSquareRange(availableTargets.First(), aoe_radius).ToList();
                }
                else
                {
                    return availableTargets.ToList();
                }
            }
        }
        set
        {
            // Clearing then adding keeps the list instance, so earlier references to the backing
            // list see the new targets.
            availableTargets.Clear();
            availableTargets.AddRange(value);
        }
    }

    public bool IsSelected = false;
    public bool IsHovering = false;

    /// <summary>
    /// Sort key for laying out buttons. A button with no data gets 100000, and Parley, Interact and
    /// Escape get 100001, 100002 and 100003. Ordinary abilities get cost times 1000, plus the char
    /// code of the first id letter, plus 10000 for tools. For example cost 3 with id "Bite" gives
    /// 3000 + 66 = 3066, and a cost-0 tool "Rope" gives 10000 + 82 = 10082.
    /// </summary>
    public int OrderNr
    {
        get
        {
            if (AbilityData == null)
            {
                return 100000;
            }
            else
            {
                int order = 0;
                if (AbilityData.AbilityId == "Parley")
                {
                    order = 100001;
                }
                else if (AbilityData.AbilityId == "Escape")
                {
                    order = 100003;
                }
                else if (AbilityData.AbilityId == "Interact")
                {
                    order = 100002;
                }
                else
                {
                    int cost = 0;
                    if (AbilityData.HasAttribute(Ability.Attr.PowerCost.ToString()))
                    {
                        cost = AbilityData.GetValue<int>(Ability.Attr.PowerCost.ToString());
                    }

                    // Negative costs are clamped to 0 so they sort with the free abilities.
                    order += (cost >= 0 ? cost : 0) * 1000;
                    // The empty-id guard avoids indexing the first character of an empty string;
                    // such an id simply adds nothing.
                    if (AbilityData.AbilityId != "")
                    {
                        order += AbilityData.AbilityId[0];
                    }
                    if (AbilityData.HasAttribute(Ability.Attr.IsTool.ToString()))
                    {
                        if (AbilityData.GetValue<int>(Ability.Attr.IsTool.ToString()) == 1)
                        {
                            order += 10000;
                        }
                    }

                    if (AbilityData.AbilityId == "Parley")
                    {
                        order = 100001;
                    }
                    else if (AbilityData.AbilityId == "Escape")
                    {
                        order = 100003;
                    }
                    else if (AbilityData.AbilityId == "Interact")
                    {
                        order = 100002;
                    }
                }

                return order;
            }
        }
    }

    /// <summary>
    /// Re-reads the Animator on each call and plays the Appear trigger only while the HUD is
    /// active, so hidden HUDs stay silent.
    /// </summary>
    public void OnVisualize()
    {
        Anim = GetComponent<Animator>();
        if (UTVisualizer.MainUI.isHUDActive)
        {
            Anim.SetTrigger("Appear");
        }
    }

    /// <summary>
    /// OnExit removes this handler, and it runs both when a scene starts loading and when the
    /// object is disabled; removing a delegate that is not subscribed is a no-op for C# events.
    /// </summary>
    void Start()
    {
        SceneLoader.onSceneLoading += OnExit;
    }

    private void OnDisable()
    {
        OnExit();
    }

    void OnExit()
    {
        SceneLoader.onSceneLoading -= OnExit;
    }

    /// <summary>
    /// Toggles the visual child and then replays the appear animation through OnVisualize.
    /// </summary>
    public void VisualizeAbility(bool status)
    {
        VisualObject.SetActive(status);
        OnVisualize();
    }

    /// <summary>
    /// Binds a real ability to this button for the given hero. UpdateUI runs before the switch
    /// because it can rewrite AbilityType to Item or Ability from the IsTool attribute, and the
    /// switch then picks icon, frame size and power display from that rewritten type.
    /// </summary>
    public void SetCardData(AbilityData data, HeroVisualizer character)
    {

        this.character = character;

        // Abilities without a design data card keep dataCard null; UpdateUI then logs and leaves
        // the previous name and description text in place.
        if (GameDesign.HasDataCard(data.AbilityId))
        {
            dataCard = GameDesign.GetDataCard(data.AbilityId);
        }
        else
        {
            dataCard = null;
        }

        AbilityData = data;

        UpdateUI();

        // The icon tint is reset to white here so only Parley's case re-tints it.
        AbilityIcon.color = Color.white;
        switch (AbilityType)
        {
            case AbilityType.Ability:
            {
                if (dataCard != null)
                {
                    AbilityIcon.sprite = dataCard.Sprite;
                }

                // Random.Range with integers excludes the upper bound, so the index runs from 0 to
                // Length - 1.
                selectedFrame = FrameSprites[UnityEngine.Random.Range(0, FrameSprites.Length)];

                PowerObject.SetActive(true);

                break;
            }

            case AbilityType.Item:
            {
                AbilityIcon.sprite = ItemSprite;
                selectedFrame = FrameSprites[UnityEngine.Random.Range(0, FrameSprites.Length)];

                PowerObject.SetActive(false);

                break;
            }

            case AbilityType.Parley:
            {
                AbilityIcon.sprite = ParleySprite;
                AbilityIcon.color = Colors.Orange;
                selectedFrame = FrameSpritesSmall[UnityEngine.Random.Range(0, FrameSpritesSmall.Length)];

                PowerObject.SetActive(false);

                break;
            }

            case AbilityType.Interact:
            {
                AbilityIcon.sprite = InteractSprite;
                selectedFrame = FrameSpritesSmall[UnityEngine.Random.Range(0, FrameSpritesSmall.Length)];

                PowerObject.SetActive(false);

                break;
            }

            case AbilityType.Escape:
            {
                AbilityIcon.sprite = EscapeSprite;
                selectedFrame = FrameSpritesSmall[UnityEngine.Random.Range(0, FrameSpritesSmall.Length)];

                PowerObject.SetActive(false);

                break;
            }
        }

        // The frame sprite is replaced only when the switch picked one; otherwise the previous
        // frame stays.
        if (selectedFrame != null)
        {
            AbilityFrame.sprite = selectedFrame;
        }
        // Shows the non-hover background that matches the final AbilityType.
        SetFrame(false);
    }

    /// <summary>
    /// Builds a synthetic ability that holds only the id "Escape", with no data card and no
    /// attributes. UpdateUI routes it to UpdateEscapeUI, which sets the sprite, tint and texts
    /// again, and the shiny effect marks it as special.
    /// </summary>
    public void SetEscapeData(HeroVisualizer character)
    {
        AbilityType = AbilityType.Escape;

        this.character = character;
        AbilityData = new AbilityData
        {
            AbilityId = "Escape",
        };

        AbilityIcon.sprite = EscapeSprite;
        AbilityIcon.color = Colors.Yellow;
        AbilityFrame.gameObject.GetComponent<UIShiny>().Play(true);
        UpdateUI();
        SetFrame(false);
    }

    /// <summary>
    /// Same setup as SetEscapeData for the Interact action, with a blue tint; UpdateUI routes it to
    /// UpdateInteractUI.
    /// </summary>
    public void SetInteractData(HeroVisualizer character)
    {
        AbilityType = AbilityType.Interact;

        this.character = character;
        AbilityData = new AbilityData
        {
            AbilityId = "Interact",
        };

        AbilityIcon.sprite = InteractSprite;
        AbilityIcon.color = Colors.Blue;
        AbilityFrame.gameObject.GetComponent<UIShiny>().Play(true);
        UpdateUI();
        SetFrame(false);
    }

    /// <summary>
    /// Same setup as SetEscapeData for the Parley action, with an orange tint; UpdateUI routes it
    /// to UpdateParleyUI.
    /// </summary>
    public void SetParleyData(HeroVisualizer character)
    {
        AbilityType = AbilityType.Parley;

        this.character = character;
        AbilityData = new AbilityData
        {
            AbilityId = "Parley",
        };

        AbilityIcon.sprite = ParleySprite;
        AbilityIcon.color = Colors.Orange;
        AbilityFrame.gameObject.GetComponent<UIShiny>().Play(true);
        UpdateUI();
        SetFrame(false);
    }

    /// <summary>
    /// `this == null` uses Unity's overloaded equality, so a destroyed component returns early.
    /// Escape, Parley and Interact return after their own fixed-text builders. Other types build
    /// the name, description and cost from the data card and attributes, then choose Item or
    /// Ability from IsTool.
    /// </summary>
    public void UpdateUI()
    {
        // Do not update targeting "cards"
        if (this == null || !gameObject || AbilityData == null)
        {
            return;
        }

        if( AbilityType == AbilityType.Parley )
        {
            UpdateParleyUI();
            return;
        }

        if( AbilityType == AbilityType.Escape )
        {
            UpdateEscapeUI();
            return;
        }

        if( AbilityType == AbilityType.Interact )
        {
            UpdateInteractUI();
            return;
        }

        if (dataCard != null)
        {
            AbilityObjectName = dataCard.DisplayName;
        }
        else
        {
            // A missing card is only logged; the code goes on so cost and type still update.
            Debug.Log("Datacard is null");
        }

        if (dataCard != null)
        {
            TextName.text = dataCard.LocalizedDisplayName;
        }

        if (dataCard != null)
        {
            TextDescription = GetFormattedDescription(dataCard.LocalizedDescription, AbilityData);
        }
        else
        {
            Debug.Log("Datacard is null");
        }

        // Extra description if
        string ExtraDataCard = "";
        // ExtraDescriptionCard names another data card whose description is appended in green,
        // passing 1 to GetFormattedLocalisedDescriptionNoRange.
        if (AbilityData.HasAttribute(Ability.Attr.ExtraDescriptionCard.ToString()))
        {
            ExtraDataCard = AbilityData.GetValue<string>(Ability.Attr.ExtraDescriptionCard.ToString());
        }

        if (!string.IsNullOrEmpty(ExtraDataCard))
        {
            DataCard extraFlavorCard = GameDesign.GetDataCard(ExtraDataCard);
            if (extraFlavorCard != null)
            {
                TextDescription += "\n\n<color=green>"+extraFlavorCard.GetFormattedLocalisedDescriptionNoRange(1)+"</color>";
            }
        }

        int cost = 0;
        if (AbilityData.HasAttribute(Ability.Attr.PowerCost.ToString()))
        {
            cost = AbilityData.GetValue<int>(Ability.Attr.PowerCost.ToString());
        }

        // Negative costs display as "0", matching the clamping in OrderNr, Select and PlayCard.
        TextCost.text = cost >= 0 ? $"{cost}" : "0";

        int isTool = 0;
        if (AbilityData.HasAttribute(Ability.Attr.IsTool.ToString()))
        {
            isTool = AbilityData.GetValue<int>(Ability.Attr.IsTool.ToString());
        }

        // Any type that reaches this point ends as Item or Ability, decided only by IsTool == 1.
        if (isTool == 1)
        {
            AbilityType = AbilityType.Item;

            // For tools the stored name becomes the localized on-screen text instead of the card's
            // DisplayName.
            AbilityObjectName = TextName.text ?? "";
            TextName.text = AbilityObjectName;
        }
        else
        {
            AbilityType = AbilityType.Ability;
        }
    }

    /// <summary>
    /// Fixed English source strings go through LocalizationHandler; the cost text is blanked
    /// because Escape carries no power cost.
    /// </summary>
    public void UpdateEscapeUI()
    {
        if (!gameObject)
        {
            return;
        }

        AbilityObjectName = "Escape";
        AbilityObjectNameLocalized = LocalizationHandler.Localize(AbilityObjectName);

        AbilityType = AbilityType.Escape;
        AbilityIcon.sprite = EscapeSprite;
        AbilityIcon.color = Colors.Yellow;

        TextName.text = AbilityObjectNameLocalized;
        TextDescription = LocalizationHandler.Localize("Escape from combat.");
        TextCost.text = "";
    }

    public void UpdateParleyUI()
    {
        if (!gameObject)
        {
            return;
        }

        AbilityObjectName = "Parley";
        AbilityObjectNameLocalized = LocalizationHandler.Localize(AbilityObjectName);

        AbilityType = AbilityType.Parley;
        AbilityIcon.sprite = ParleySprite;
        AbilityIcon.color = Colors.Orange;

        // The localized Parley name is wrapped in an orange rich-text colour tag, unlike the
        // Escape and Interact names.
        TextName.text = "<color="+Colors.GetHexCode(Colors.Orange)+">"+ AbilityObjectNameLocalized+"</color>";
        TextDescription = LocalizationHandler.Localize("Target an Animal to have a mostly civil conversation.");
        TextCost.text = "";
    }

    public void UpdateInteractUI()
    {
        if (!gameObject)
        {
            return;
        }

        AbilityObjectName = "Interact";
        AbilityObjectNameLocalized = LocalizationHandler.Localize(AbilityObjectName);

        AbilityType = AbilityType.Interact;
        AbilityIcon.sprite = InteractSprite;
        AbilityIcon.color = Colors.Blue;

        TextName.text = AbilityObjectNameLocalized;
        TextDescription = LocalizationHandler.Localize("Interact with an object.");
        TextCost.text = "";
    }

    /// <summary>
    /// Passing true selects the hover background. Abilities and items use the large backgrounds,
    /// while Parley, Interact and Escape use the small ones, matching the frame sizes chosen in
    /// SetCardData. Any other type leaves Background unchanged.
    /// </summary>
    public void SetFrame(bool status)
    {
        switch (AbilityType)
        {
            case AbilityType.Ability:
            case AbilityType.Item:
            {
                if (status)
                {
                    Background.sprite = BackgroundHover;
                }
                else
                {
                    Background.sprite = BackgroundNormal;
                }

                break;
            }

            case AbilityType.Parley:
            case AbilityType.Interact:
            case AbilityType.Escape:
            {
                if (status)
                {
                    Background.sprite = BackgroundHoverSmall;
                }
                else
                {
                    Background.sprite = BackgroundNormalSmall;
                }

                break;
            }

            default:
            {
                selectedFrame = FrameSprites[0];

                break;
            }
        }
    }

    /// <summary>
    /// True only when the bound hero's own ability list has an entry with the same id, so a
    /// synthetic Escape/Interact/Parley counts only if the hero lists it as well.
    /// </summary>
    public bool CardIsPlayable()
    {
        bool playable = false;

        if (character != null && AbilityData != null)
        {
            if (character.AbilityData.Exists(x => x.AbilityId == AbilityData.AbilityId))
            {
                playable = true;
            }
        }

        return playable;
    }

    /// <summary>
    /// A positive UnitStatusEffects value on the hero overrides the requested status and forces the
    /// button unplayable. The icon then ends up pure white or grey, which also replaces any Escape,
    /// Interact or Parley tint.
    /// </summary>
    public void SetIsPlayable(bool status)
    {
        bool playable = status;

        if (character != null)
        {
            if (character.Value<int>(UnitStatus.UnitStatusEffects.ToString()) > 0)
            {
                playable = false;
            }
        }

        if (playable)
        {
            AbilityIcon.color = Color.white;
            AbilityIcon.color = Color.white;
        }
        else
        {
            AbilityIcon.color = Color.grey;
            AbilityIcon.color = Color.grey;
        }

        IsPlayable = playable;
    }

    /// <summary>
    /// Only marks the button unplayable and greys it; nothing is hidden.
    /// </summary>
    public void HideIfPlayedCategory()
    {
        SetIsPlayable(false);
    }

    /// <summary>
    /// Same effect as HideIfPlayedCategory: the button is greyed and click-blocked.
    /// </summary>
    public void CloseCardUI()
    {
        SetIsPlayable(false);
    }

    public void ClickOnCard()
    {
        TryPlayCard();
    }

    /// <summary>
    /// Both gates must pass: not disabled by isDisabled, and marked playable by SetIsPlayable.
    /// </summary>
    public void TryPlayCard()
    {
        if (!isDisabled && IsPlayable)
        {
            TargetCard();
        }

    }

    /// <summary>
    /// The callback runs first, then Parley records itself as played on the acting hero and opens
    /// the parley text, and finally the targeting visuals are shown.
    /// </summary>
    private void TargetCard()
    {
        if (Callback != null)
        {
            Callback.Invoke();

            if (AbilityType == AbilityType.Parley)
            {
                this.UTVisualizer.AbilityHandler.CurrentCharacter.AddToCardsPlayed("Parley");
                this.UTVisualizer.ParleyHandler.OpenParleyText();
            }

            VisualizeCardTargeting();
        }
    }

    /// <summary>
    /// Only Parley, Interact and Escape highlight their targets here, in highlight mode 1; ordinary
    /// abilities get their tiles highlighted in Select. Every non-null ability becomes the tile
    /// handler's current ability.
    /// </summary>
    public void VisualizeCardTargeting()
    {
        if (AbilityType == AbilityType.Parley || AbilityType == AbilityType.Interact || AbilityType == AbilityType.Escape)
        {
            this.UTVisualizer.TileHandler.HighlightTiles(AvailableTargets, 1);
        }

        if (AbilityData != null)
        {
            this.UTVisualizer.TileHandler.CurrentAbility = AbilityData;
        }
    }

    /// <summary>
    /// Charges the clamped power cost to the acting hero, then refreshes every card so
    /// affordability updates. After that it deselects, greys the button, drops the callback and
    /// retires the button: special actions are destroyed and tools are deactivated. Finally it
    /// clears the selected ability and disables all cards.
    /// </summary>
    public void PlayCard()
    {
        if(AbilityData != null)
        {
            int cost = 0;
            if (AbilityData.HasAttribute(Ability.Attr.PowerCost.ToString()))
            {
                cost = AbilityData.GetValue<int>(Ability.Attr.PowerCost.ToString());
            }

            this.UTVisualizer.AbilityHandler.CurrentCharacter.Power -= cost >= 0 ? cost : 0;
            this.UTVisualizer.AbilityHandler.UpdateCardVisuals();
        }

        Deselect();
        SetIsPlayable(false);
        ClearCallback();

        if (AbilityType == AbilityType.Parley || AbilityType == AbilityType.Interact || AbilityType == AbilityType.Escape)
        {
            // Unity's Destroy takes effect at the end of the frame, so the rest of this method
            // still runs on this object.
            Destroy(gameObject);
        }

        if (AbilityData.HasAttribute(Ability.Attr.IsTool.ToString()))
        {
            if (AbilityData.GetValue<int>(Ability.Attr.IsTool.ToString()) == 1)
            {
                // Deactivation fires OnDisable, which unsubscribes from scene loading.
                gameObject.SetActive(false);
            }
        }

        this.UTVisualizer.SelectedAbility = null;
        this.UTVisualizer.AbilityHandler.DisableAllCards();
    }

    /// <summary>
    /// Only drops the hover animation flag; selection state, highlights and previews are left as
    /// they are.
    /// </summary>
    public void CancelCard()
    {
        if (!gameObject)
        {
            return;
        }

        Anim.SetBool("Hover", false);
    }

    public void ClearCallback()
    {
        ActionData = null;
        Callback = null;
    }

    /// <summary>
    /// Hover handling. It needs a bound hero, plays the mouse-over sound only outside targeting
    /// mode, makes this the tile handler's current ability, and previews the clamped power cost
    /// with the description text. Tile highlighting is skipped while the hero moves or when no
    /// ActionData is set.
    /// </summary>
    public void Select()
    {
        if(character == null)
        {
            return;
        }

        Anim.SetBool("Hover", true);

        IsSelected = true;
        SetFrame(true);

        if (!this.UTVisualizer.AbilityHandler.IsTargeting)
        {
            SoundController.Instance.PlayEffect(SoundMouseover, 0.1f);
        }

        UTVisualizer.TileHandler.CurrentAbility = AbilityData;
        UTVisualizer.TileHandler.CurrentAbilityObject = this;

        int cost = 0;
        if (AbilityData.HasAttribute(Ability.Attr.PowerCost.ToString()))
        {
            cost = AbilityData.GetValue<int>(Ability.Attr.PowerCost.ToString());
        }

        UTVisualizer.InformationVisualizer.PreviewPowerUse(cost >= 0 ? cost : 0);
        UTVisualizer.InformationVisualizer.ShowAbilityText(this);

        if (character.isMoving)
        {
            return;
        }

        if (ActionData == null )
        {
            return;
        }

        int castRange = 0;
        if (AbilityData.HasAttribute(Ability.Attr.CastRange.ToString()))
        {
            castRange = AbilityData.GetValue<int>(Ability.Attr.CastRange.ToString());
        }

        PatternType patternType = PatternType.Default;
        if (AbilityData.HasAttribute(Ability.Attr.PatternType.ToString()))
        {
            patternType = AbilityData.GetValue<PatternType>(Ability.Attr.PatternType.ToString());
        }

        // Range and targets are drawn from the acting hero's tile in AbilityHandler, not from this
        // button's bound character.
        TileHandler.HighlightTilesTargetsAndRange(UTVisualizer.AbilityHandler.CurrentCharacter.currentTile, AvailableTargets, castRange);

        // Highlight the Line attack visual
        if (patternType == PatternType.Line)
        {
            UTVisualizer.AbilityHandler.CurrentCharacter.currentTile.ShowLineAttackVisual();
        }

        // AllDir shows the same line visual as Line.
        if (patternType == PatternType.AllDir)
        {
            UTVisualizer.AbilityHandler.CurrentCharacter.currentTile.ShowLineAttackVisual();
        }
    }

    /// <summary>
    /// Undoes Select: it clears the tint, hover flag and background, hides any line visual with
    /// null checks along the hero's tile chain, resets tile highlights and clears the power and
    /// text previews.
    /// </summary>
    public void Deselect()
    {
        AbilityFrame.color = Color.white;

        Anim?.SetBool("Hover", false);

        IsSelected = false;
        SetFrame(false);

        UTVisualizer.AbilityHandler.CurrentCharacter?.currentTile?.HideLineAttackVisual();

        TileHandler.ResetTileHighlights(true);
        UTVisualizer.InformationVisualizer.ClearPreviewPowerUse();
        UTVisualizer.InformationVisualizer.CloseAbilityText();
    }

    /// <summary>
    /// Returns "" for null data or an empty description. Otherwise it appends range info, makes
    /// sure a {buffs} token exists and replaces each {key}. For example "Deals {damage}" with cast
    /// range 3 becomes "Deals {damage}\n&lt;grey&gt;Cast Range 3&lt;/grey&gt;\n{buffs}", and then
    /// gets a damage range and the effect list, or "" when there are no effects.
    /// </summary>
    public string GetFormattedDescription(string description, AbilityData data)
    {
        if (data == null || description == "" || data == null)
            return "";

        // Format the statuseffects description
        string desc = description;

        // Add range if needed
        desc += GetRangeData(data);

        // If none of the special keys are used return the standard description
        if (string.IsNullOrEmpty(desc))
        {
            return desc;
        }

        // The buffs token is forced in so status effects always appear under the text, even when
        // the card text omits it.
        if (!desc.Contains("{buffs}"))
        {
            desc += "\n{buffs}";
        }

        // Construct list of key strings from ability
        List<string> keys = ConstructKeys(desc);

        keys.ForEach(k =>
        {
            string key = k.Replace("{", "").Replace("}", "");
            string value = "";
            // Only damage and buffs are matched case-insensitively. Any other key is looked up as
            // an attribute with its original case, and its value's text is inserted, or "" when
            // the attribute or value is missing.
            switch (key.ToLower())
            {
                case "damage":
                {
                    if (data != null)
                    {
                        value = GetDamageKeyDescription(data);
                    }

                    break;
                }
                case "buffs":
                {
                    if (data != null)
                    {
                        value = GetBuffKeyDescription(data);
                    }

                    break;
                }
                default:
                {
                    value = data.HasAttribute(key) ? data != null ? data.GetValue<object>(key)!=null ? data.GetValue<object>(key).ToString() : "" : "" : "";
                    break;
                }
            }

            // string.Replace swaps every occurrence, so a token listed twice is already gone when
            // its second entry is processed.
            desc = desc.Replace(k, value);
        });

        return desc;
    }

    /// <summary>
    /// Line and AllDir patterns report the pattern name with AreaRange and ignore cast range.
    /// Otherwise, without a CastRange attribute, the result is "". The table: area 0 and cast 0
    /// gives Targets Self, 0 and 1 gives Single-Target Melee, 1 and 0 gives all in melee range,
    /// above 1 and 0 gives Targets Self with an Area, and any positive cast gives Cast Range C plus
    /// ", Area A" when the area is positive.
    /// </summary>
    private string GetRangeData(AbilityData ability)
    {
        // Using the pattern type in the ability to say if its a line, cross, or a circle range
        string additionalInfo = "";

        int aoe_range = 0;
        if (ability.HasAttribute(Ability.Attr.AreaRange.ToString()))
        {
            aoe_range = ability.GetValue<int>(Ability.Attr.AreaRange.ToString());
        }

        PatternType patternType = PatternType.Default;
        if (AbilityData.HasAttribute(Ability.Attr.PatternType.ToString()))
        {
            patternType = ability.GetValue<PatternType>(Ability.Attr.PatternType.ToString());
        }

        if (patternType == PatternType.Line)
        {
            // Specific description for lines + sign
            additionalInfo = string.Format("{0}, {1} {2}", LocalizationHandler.Localize("Line"), LocalizationHandler.Localize("Range"), aoe_range);

            if (additionalInfo != "")
            {
                additionalInfo = "\n<color=grey>" + additionalInfo + "</color>";
            }

            return additionalInfo;
        }

        if (patternType == PatternType.AllDir)
        {
            // Specific description for lines + sign
            additionalInfo = string.Format("{0}, {1} {2}", LocalizationHandler.Localize("All Directions"), LocalizationHandler.Localize("Range"), aoe_range);

            if (additionalInfo != "")
            {
                additionalInfo = "\n<color=grey>" + additionalInfo + "</color>";
            }

            return additionalInfo;
        }

        // additionalInfo is still empty at this point, so this branch always returns "".
        if (!ability.HasAttribute(Ability.Attr.CastRange.ToString()))
        {
            if (additionalInfo != "")
            {
                additionalInfo = "\n<color=grey>" + additionalInfo + "</color>";
            }

            return additionalInfo;
        }

        int cast_range = 0;
        if (ability.HasAttribute(Ability.Attr.CastRange.ToString()))
        {
            cast_range = ability.GetValue<int>(Ability.Attr.CastRange.ToString());
        }

        if (aoe_range == 0 && cast_range == 0)
        {
            additionalInfo = LocalizationHandler.Localize("Targets Self"); 
        }
        else if (aoe_range == 0 && cast_range == 1)
        {
            additionalInfo = LocalizationHandler.Localize("Single-Target Melee");
        }
        else if (aoe_range == 1 && cast_range == 0)
        {
            additionalInfo = LocalizationHandler.Localize("Targets all in Melee Range");
        }
        else if (aoe_range > 1 && cast_range == 0)
        {
            additionalInfo = string.Format("{0}, {1} {2}", LocalizationHandler.Localize("Targets Self"), LocalizationHandler.Localize("Area"), aoe_range);
        }
        else if (cast_range > 0)
        {
            // Choose based on aoe
            additionalInfo = string.Format("{0} {1}", LocalizationHandler.Localize("Cast Range"), cast_range);

            if (aoe_range > 0)
            {
                additionalInfo += string.Format(", {0} {1}", LocalizationHandler.Localize("Area"), aoe_range);
            }
        }

        // Values that match no branch, such as negative ranges, leave the text empty and add no
        // line.
        if (additionalInfo != "")
        {
            additionalInfo = "\n<color=grey>" + additionalInfo + "</color>";
        }

        return additionalInfo;
    }

    /// <summary>
    /// Builds "Applies:" followed by one line per targeted effect, then "On self:" and its lines.
    /// For example applied [Poison] and self [Speed] give "Applies:\nPoison 3\nOn self:\nSpeed 2".
    /// With only self effects it reads "Applies On self:\n…". Each effect also adds its full text
    /// to StatusEffectFullText.
    /// </summary>
    private string GetBuffKeyDescription(AbilityData data)
    {
        StatusEffectFullText.Clear();

        List<StatusEffectInflict> selfEffects = new List<StatusEffectInflict>();
        List<StatusEffectInflict> appliedEffects = new List<StatusEffectInflict>();

        if (data.HasAttribute("AppliedStatusEffects"))
        {
            appliedEffects = data.GetValue<List<StatusEffectInflict>>("AppliedStatusEffects");
        }

        if (data.HasAttribute("StatusEffectsSelf"))
        {
            selfEffects = data.GetValue<List<StatusEffectInflict>>("StatusEffectsSelf");
        }

        if ((appliedEffects == null && selfEffects == null) || ((appliedEffects.Count == 0) && (selfEffects.Count == 0)))
        {
            return "";
        }

        string text = LocalizationHandler.Localize("Applies");
        // count only decides whether a newline separator goes before the next effect, and it
        // restarts for the self list.
        int count = 0;
        bool hasappliedEffects = false;

        if (appliedEffects != null && appliedEffects.Any())
        {
            hasappliedEffects = true;
                
            text += ":\n";

            count = 0;
            appliedEffects.ForEach(effect =>
            {
                if (count > 0)
                {
                    text += "\n";
                }
                count++;

                text += GetEffectDescription(effect);
                StatusEffectFullText.Add(GetStatusEffectFullText(effect));
            });
        }

        if(selfEffects != null && selfEffects.Any())
        {
            text += (hasappliedEffects ? "\n" : " ") + LocalizationHandler.Localize("On self") + ":\n";

            count = 0;
            selfEffects.ForEach(effect =>
            {
                if (count > 0)
                {
                    text += "\n";
                }
                count++;

                text += GetEffectDescription(effect);
                StatusEffectFullText.Add(GetStatusEffectFullText(effect));
            });
        }

        return text;
    }

    /// <summary>
    /// Returns the yellow effect name plus an amount. Poison, Bleed, Torment and Restore scale
    /// Duration with CalculateDoTStacks, and Attack, Defense and Speed scale it with
    /// CalculateBuffStacks, using the hero's Critical value; other effects show the raw Duration.
    /// Stackable effects show a bare number, while others show a grey "N turns".
    /// </summary>
    private string GetEffectDescription(StatusEffectInflict effect)
    {
        if (character == null || effect == null)
        {
            return "";
        }
        
        // 1 - Find the correct name
        string statusEffectName = "<color=" + Colors.GetHexCode(Colors.Yellow) + ">" + LocalizationHandler.Instance.GetSODisplayName(GameDesign.GetDataCard(effect.StatusEffect.DisplayName)) + "</color>";

        // 2 - Check if this statuseffect can stack
        bool canStack = effect.StatusEffect.GetValue<bool>("CanStack");

        // 3 - add the duration + color
        int duration = effect.StatusEffect.GetValue<int>("Duration");

        // 4 - Get the crit value 
        int critical = character.Value<int>(UnitAttr.Critical.ToString());

        // 5 - Critical hit boost the duration at each step. 1 stack, 2 stack, 4 stacks, 8 stacks, 16 stacks, 32, etc.
        if( effect.StatusEffect.DisplayName == "Poison" || effect.StatusEffect.DisplayName == "Bleed" || effect.StatusEffect.DisplayName == "Torment" || effect.StatusEffect.DisplayName == "Restore" )
        {
            duration = GameAPI.CalculateDoTStacks(critical, duration);
        }
        else if (effect.StatusEffect.DisplayName == "Attack" || effect.StatusEffect.DisplayName == "Defense" || effect.StatusEffect.DisplayName == "Speed")
        {
            duration = GameAPI.CalculateBuffStacks(critical, duration);
        }

        // 6 - Now check if this statuseffect is a {any} stack or not and add the damage (+ dmg)to its the description accordingly
        if( Mathf.Abs(duration) > 0 )
        {
            if (canStack)
            {
                statusEffectName += $" {duration}";
            }
            else
            {
                // The singular "turn" is used for any duration of 1 or below, including negatives.
                statusEffectName += String.Format( "<color={0}><size=14> {1} {2}</size></color>", Colors.GetHexCode(new Color32(180,180,180,200)), duration, duration > 1 ? LocalizationHandler.Localize("turns") : LocalizationHandler.Localize("turn") );
            }
        }

        return statusEffectName;
    }
    
    /// <summary>
    /// Yellow localized name, then the card description scaled by the hero's Critical value, then a
    /// blank line so the collected entries read as separate paragraphs.
    /// </summary>
    private string GetStatusEffectFullText(StatusEffectInflict effect)
    {
        if (character == null || effect == null)
        {
            return "";
        }

        return "<color=" + Colors.GetHexCode(Colors.Yellow) + ">" + GameDesign.GetDataCard(effect.StatusEffect.DisplayName).LocalizedDisplayName + "</color>" + "\n" +GameDesign.GetDataCard(effect.StatusEffect.DisplayName).GetFormattedLocalisedDescriptionNoRange( character.Value<int>(UnitAttr.Critical.ToString()) ) + "\n\n";
    }

    /// <summary>
    /// Only the first damage type with a positive maximum is shown, checked in order physical,
    /// elemental, mental. Both ends of the range go through CalculateDamage with the hero's
    /// Critical and Level, and each type has its own colour and sprite index. It returns "" without
    /// a hero or when no type has damage.
    /// </summary>
    private string GetDamageKeyDescription(AbilityData data)
    {
        if (character == null)
        {
            return "";
        }

        int critical = character.GetValue<int>(UnitAttr.Critical.ToString());
        int level = character.GetValue<int>(UnitAttr.Level.ToString());

        int physical = 0;
        int elemental = 0;
        int mental = 0;

        string text = "";

        if (data.HasAttribute(Ability.Attr.DamageMaxPhysical.ToString()))
        {
            physical = data.GetValue<int>("DamageMaxPhysical");
        }

        if (physical > 0)
        {
            int minphysical = data.GetValue<int>("DamageMinPhysical");
            text += String.Format("<color={0}>{1}-{2}  <sprite=2 tint => </color>", Colors.GetHexCode(Colors.Orange), GameAPI.CalculateDamage(critical, minphysical, level, 0), GameAPI.CalculateDamage(critical, physical, level, 0) );
            return text;
        }

        if (data.HasAttribute(Ability.Attr.DamageMaxElemental.ToString()))
        {
            elemental = data.GetValue<int>("DamageMaxElemental");
        }

        if (elemental > 0)
        {
            int minelemental = data.GetValue<int>("DamageMinElemental");
            text += String.Format("<color={0}>{1}-{2} <sprite=1 tint => </color>", Colors.GetHexCode(Colors.Purple), GameAPI.CalculateDamage(critical, minelemental, level, 0), GameAPI.CalculateDamage(critical, elemental, level, 0));
            return text;
        }

        if (data.HasAttribute(Ability.Attr.DamageMaxMental.ToString()))
        {
            mental = data.GetValue<int>("DamageMaxMental");
        }

        if (mental > 0)
        {
            int minmental = data.GetValue<int>("DamageMinMental");
            text += String.Format("<color={0}>{1}-{2} <sprite=3 tint => </color>", Colors.GetHexCode(Colors.Blue), GameAPI.CalculateDamage(critical, minmental, level, 0), GameAPI.CalculateDamage(critical, mental, level, 0));
            return text;
        }

        return text;
    }

    /// <summary>
    /// Collects every brace-delimited token with its braces included, for example "{damage} and
    /// {buffs}" gives ["{damage}", "{buffs}"]. An opening brace that is never closed adds nothing,
    /// and a second opening brace before a closing one restarts the key with that brace kept in it.
    /// </summary>
    static List<string> ConstructKeys(string desc)
    {
        List<string> keys = new List<string>();
        for (int i = 0; i < desc.Length; i++)
        {
            if (desc[i] == '{')
            {
                string key = "";
                i++;

                for (; i < desc.Length; i++)
                {
                    if (desc[i] == '}')
                    {
                        keys.Add("{" + key + "}");
                        break;
                    }
                    else if (desc[i] == '{')
                    {
                        key = "";
                    }

                    key += desc[i];
                }
            }
        }

        return keys;
    }
}
