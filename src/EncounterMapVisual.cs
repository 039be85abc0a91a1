/*
 * Drives one encounter marker on the overworld map: it turns a RegionEncounter into an icon,
 * background, reward badge and hover tooltip, and lets the player pick it. Setup fills the cached
 * text and sprites, and RefreshVisual reapplies them whenever the selectable state changes. The
 * map enables a marker with EnableForSelection and a callback, and a click or controller press
 * then runs that callback once. Hover and select events from mouse and controller share OnHover
 * and OnExitHover, which pick between the navigation controller's tooltip and the shared
 * CharacterUI tooltip according to the active input device.
 */
using System;
using System.Collections;
using General.Colors;
using Nest.Core.Domain.Data;
using Coffee.UIEffects;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.Region;
using UntamedTactics.Overworld.Domain.GameDesign.WorldSetup;
using static UntamedTactics.Overworld.Domain.GameDesign.WorldSetup.Encounter;

public class EncounterMapVisual : MonoBehaviour, IPointerClickHandler, ISelectHandler, IDeselectHandler, IPointerEnterHandler,IPointerExitHandler
{
    /// <summary>
    /// Data card source used to look up localized names, descriptions and reward cards by id.
    /// </summary>
    public GameDesignDataCard GameDesign;

    [Header("Object")]
    public Image Image;
    public Image Glow;
    public Image Background;

    public Sprite MainQuestIcon;
    public Sprite MainQuestHoverIcon;
    public Sprite SideQuestIcon;
    public Sprite SideQuestHoverIcon;
    
    public Color32 MainQuestColor;
    public Color32 SidequestColor;

	public Image HoveringSelectionObject;
	public Image HoveringSelectionImage;
    public GameObject Visual;
    public GameObject ParticleConstant;
    public GameObject FinalQuestImage;

	/// <summary>
	/// Source of every displayed value; Setup must run before any other method, since nearly all of
	/// them read it without a null check.
	/// </summary>
	public RegionEncounter RegionEncounter { get; protected set; }

    [Header("Data")]
	public string Title;
	public EncounterType EncounterType;
	public string Description;
	public Sprite HiddenIcon;
	/// <summary>
	/// Indexed by position: SetEncounterImage uses slots 0 to 9, so the array must hold at least
	/// ten sprites or a hidden or typed encounter will throw.
	/// </summary>
	public Sprite[] EncounterImages;
    public Color32 CompletedBackgroundColor;
    public Color32 StoryEncounterColor;
    public Color32 MysteryEncounterColor;

	public MapController MapController;

	protected Animator anim;

    [Header ("Sound")]
    public AudioClip SoundHover;
    public AudioClip SoundClick;

    /// <summary>
    /// Set by EnableForSelection and cleared by Disable; ButtonPressed invokes it with this marker.
    /// </summary>
    Action<EncounterMapVisual> callback;

    /// <summary>
    /// Forwards to the region entry's encounter, so it throws if RegionEncounter is not set yet and
    /// is null when the entry has no encounter.
    /// </summary>
    public Encounter Encounter
    {
        get
        {
            return RegionEncounter.Encounter;
        }
    }

    [Header("Reward")]
    public Image RewardIcon;
    public GameObject RewardObject;
    public TextMeshProUGUI RewardText;
    /// <summary>
    /// Tooltip strings built by SetEncounterImage and SetRewardImage and only read later by
    /// OnHover, so they are stale until one of those runs.
    /// </summary>
    string encounterHoverTitle;
    string rewardHoverTitle;
    string rewardHoverText;
    public Sprite IconUpgrades;
    public Sprite IconXP;
    public Sprite IconGold;
    public Sprite IconArtefacts;

    public GameObject ParticlesBoom;
    public UIShiny uIShiny;

    /// <summary>
    /// Selection flag raised by EnableForSelection and lowered by Disable and ButtonPressed; it
    /// gates clicks, hover effects, glow and particles.
    /// </summary>
    public bool enabled { get; private set; }

    [Header ("Controller support")]
    public Button selectable;
    RegionVisual regionVisual;
    /// <summary>
    /// True for one second after a controller enable, so the press that opened the map cannot also
    /// pick this encounter.
    /// </summary>
    bool dubbleButtonPressPrevention;

    /// <summary>
    /// Order matters here: RegionEncounter is stored first because the Encounter property and every
    /// later helper read it, and RefreshVisual runs last so the glow and reward badge reflect the
    /// current enabled flag.
    /// </summary>
    public virtual void Setup(RegionEncounter regionEncounter)
    {
            RegionEncounter = regionEncounter;

            if (Encounter != null)
            {
                Title = GameDesign.GetDataCard(Encounter.Name).LocalizedDisplayName;
                // A battle's description is the localized name of its win condition instead of the
                // data card text.
                if (Encounter is BattleEncounter)
                {
                    Description = LocalizationHandler.Localize((Encounter as BattleEncounter).WinCondition.ToString());
                }
                else
                {
                    Description = GameDesign.GetDataCard((Encounter.Name)).LocalizedDescription;
                }
            }
            else
            {
                Title = LocalizationHandler.Localize("Missing Encounter");
                Description = LocalizationHandler.Localize("Missing");
            }

            EncounterType = regionEncounter.EncounterType;

            anim = GetComponent<Animator>();

            SetEncounterImage();
            SetRewardImage();
            if (RegionEncounter.IsQuest)
            {
                Background.sprite = MainQuestIcon;
            }
            else
            {
                Background.sprite = SideQuestIcon;
            }

            RefreshVisual();

        regionVisual = GetComponentInParent<RegionVisual>();
    }

    /// <summary>
    /// Builds the reward badge and its tooltip lines. The badge starts hidden and stays hidden
    /// here; RefreshVisual is what turns it on for visible entries with a reward.
    /// </summary>
    void SetRewardImage()
    {
        RewardObject.SetActive(false);

        if (RegionEncounter.Reward == null)
        {
            return;
        }

        // Hidden encounters keep their reward secret, so the tooltip strings are also left unset.
        if (RegionEncounter.IsHidden)
        {
            return;
        }

        // The count is only drawn when more than one is given: an amount of 1 hides the text, an
        // amount of 3 shows "3".
        RewardText.gameObject.SetActive(RegionEncounter.Reward.RewardAmount > 1);
        RewardText.text = RegionEncounter.Reward.RewardAmount.ToString();

        // Reset to white so the item cases, which set no color, do not inherit a tint from an
        // earlier call.
        RewardIcon.color = Color.white;

        switch (RegionEncounter.Reward.Type)
        {
            case EncounterReward.EncounterRewardType.UPGRADE:
                RewardIcon.sprite = IconUpgrades;
                RewardIcon.color = Colors.Upgrades;
                // Produces a localized "Reward:" line, then the amount and label wrapped in a
                // rich-text color tag using the reward's hex color, e.g. 2 upgrades colored with
                // Colors.Upgrades.
                rewardHoverTitle = string.Format("{0}:\n<color={1}>{2} {3}</color>", LocalizationHandler.Localize("Reward"), Colors.GetHexCode(Colors.Upgrades), RegionEncounter.Reward.RewardAmount, LocalizationHandler.Localize("Upgrades"));
                rewardHoverText = "";
                break;

            case EncounterReward.EncounterRewardType.ARTEFACT:
                RewardIcon.sprite = IconArtefacts;
                RewardIcon.color = Colors.Artefacts;
                rewardHoverTitle = string.Format("{0}:\n<color={1}>{2} {3}</color>", LocalizationHandler.Localize("Reward"), Colors.GetHexCode(Colors.Artefacts), RegionEncounter.Reward.RewardAmount, LocalizationHandler.Localize("Artefacts"));
                rewardHoverText = "";
                break;

            case EncounterReward.EncounterRewardType.GOLD:
                RewardIcon.sprite = IconGold;
                RewardIcon.color = Color.white;
                rewardHoverTitle = string.Format("{0}:\n<color={1}>{2} {3}</color>", LocalizationHandler.Localize("Reward"), Colors.GetHexCode(Colors.Yellow), RegionEncounter.Reward.RewardAmount, LocalizationHandler.Localize("Gold"));
                rewardHoverText = "";
                break;

            case EncounterReward.EncounterRewardType.GEM:
                
            // Item-type rewards are looked up by RewardId; their tooltip names the card in its
            // rarity color, followed by the kind in parentheses, and adds the card description in
            // the second line.
            GemDataCard gemCard = (GameDesign.GetDataCard(RegionEncounter.Reward.RewardId) as GemDataCard);
            
            rewardHoverTitle = LocalizationHandler.Localize("Reward") + ":\n<color=" + CharacterUI.GetRarityColor(gemCard.Rarity) + ">" + gemCard.LocalizedDisplayName + "</color> (" + LocalizationHandler.Localize("Gem") + ")";
            RewardIcon.sprite = gemCard.Sprite;
            rewardHoverText = gemCard.LocalizedDescription ?? "";
            break;

            case EncounterReward.EncounterRewardType.RUNE:

            RuneDataCard runeCard = (GameDesign.GetDataCard(RegionEncounter.Reward.RewardId) as RuneDataCard);
            
            rewardHoverTitle = LocalizationHandler.Localize("Reward") + ":\n<color=" + CharacterUI.GetRarityColor(runeCard.Rarity) + ">" + runeCard.LocalizedDisplayName + "</color> (" + LocalizationHandler.Localize("Rune") + ")";
            RewardIcon.sprite = runeCard.Sprite;
            rewardHoverText = runeCard.LocalizedDescription ?? "";
            break;

            case EncounterReward.EncounterRewardType.REAGENT:

            ItemDataCard itemCard = (GameDesign.GetDataCard(RegionEncounter.Reward.RewardId) as ItemDataCard);
            
            rewardHoverTitle = LocalizationHandler.Localize("Reward") + ":\n<color=" + CharacterUI.GetRarityColor(itemCard.Rarity) + ">" + itemCard.LocalizedDisplayName + "</color> (" + LocalizationHandler.Localize("Potion") + ")";
            RewardIcon.sprite = itemCard.Sprite;
            rewardHoverText = itemCard.LocalizedDescription ?? "";
            break;

            case EncounterReward.EncounterRewardType.TOME:
            TomeDataCard tomeCard = GameDesign.GetDataCard(RegionEncounter.Reward.RewardId) as TomeDataCard;
            rewardHoverTitle = LocalizationHandler.Localize("Reward") + ":\n<color=" + CharacterUI.GetRarityColor(tomeCard.Rarity) + ">" + tomeCard.LocalizedDisplayName + "</color> (" + LocalizationHandler.Localize("Tome") + ")";
            RewardIcon.sprite = tomeCard.Sprite;
            rewardHoverText = tomeCard.LocalizedDescription ?? "";
            break;

            case EncounterReward.EncounterRewardType.XP:
                RewardIcon.sprite = IconXP;
                RewardIcon.color = Colors.Blue;
                rewardHoverTitle = string.Format("{0}:\n<color={1}>{2} {3}</color>", LocalizationHandler.Localize("Reward"), Colors.GetHexCode(Colors.Blue), RegionEncounter.Reward.RewardAmount, LocalizationHandler.Localize("Bonus Experience") );
                rewardHoverText = "";
                break;

            // Unknown reward types leave the badge off and only log.
            default:
                RewardObject.SetActive(false);
                Debug.Log("[Map] Unidentified reward assigned to Encounter Map Visual.");
                break;
        }
    }

    /// <summary>
    /// Picks the marker sprite and the tooltip title from the encounter's hidden state, type and
    /// win condition. The image is hidden first and only reshown at the end, so scroll encounters
    /// end up with no marker image.
    /// </summary>
    void SetEncounterImage()
    {
        Image.gameObject.SetActive(false);

        if (RegionEncounter.IsQuest)
        {
            // Only quests touch the final-quest image; it shows while the quest is still open.
            FinalQuestImage.SetActive(RegionEncounter.IsQuest && !RegionEncounter.IsComplete);
        }
        if (RegionEncounter.IsComplete)
        {
            Image.color = CompletedBackgroundColor;
        }
        else
        {
            Image.color = Color.white;
        }
        // A hidden encounter shows slot 9 and "???" whatever its real type.
        if (RegionEncounter.IsHidden)
        {
            encounterHoverTitle = LocalizationHandler.Localize("???");
            Image.sprite = EncounterImages[9];
        }
        else
        {
            if (RegionEncounter.EncounterType == EncounterType.MERCHANT)
            {
                encounterHoverTitle = LocalizationHandler.Localize("Traveller");
                Image.sprite = EncounterImages[7];
            }

            if (RegionEncounter.EncounterType == EncounterType.EVENT)
            {
                encounterHoverTitle = LocalizationHandler.Localize("Event");
                Image.sprite = EncounterImages[0];
            }

            if (RegionEncounter.EncounterType == EncounterType.CHARACTEREVENT)
            {
                encounterHoverTitle = LocalizationHandler.Localize("Character Event");
                Image.sprite = EncounterImages[8];
            }

            // Battles choose by win condition; boss and leader share slot 2, and a condition not
            // listed keeps whatever sprite and title were there before.
            if (RegionEncounter.EncounterType == EncounterType.BATTLE)
            {
                switch (RegionEncounter.WinCondition)
                {
                    case WinCondition.DEFEAT_ALL:
                        encounterHoverTitle = LocalizationHandler.Localize("Battle") + " - " + LocalizationHandler.Localize("Defeat All");
                        Image.sprite = EncounterImages[1];
                        break;

                    case WinCondition.DEFEAT_BOSS:
                        encounterHoverTitle = LocalizationHandler.Localize("Battle") + " - " + LocalizationHandler.Localize("Defeat Boss");
                        Image.sprite = EncounterImages[2];
                        break;

                    case WinCondition.DEFEAT_LEADER:
                        encounterHoverTitle = LocalizationHandler.Localize("Battle") + " - " + LocalizationHandler.Localize("Defeat Leader");
                        Image.sprite = EncounterImages[2];
                        break;

                    case WinCondition.ESCAPE:
                        encounterHoverTitle = LocalizationHandler.Localize("Battle") + " - " + LocalizationHandler.Localize("Escape");
                        Image.sprite = EncounterImages[3];
                        break;
                    case WinCondition.ESCORT:
                        encounterHoverTitle = LocalizationHandler.Localize("Battle") + " - " + LocalizationHandler.Localize("Escort");
                        Image.sprite = EncounterImages[4];
                        break;
                    case WinCondition.SEEK_AND_DESTROY:
                        encounterHoverTitle = LocalizationHandler.Localize("Battle") + " - " + LocalizationHandler.Localize("Escape");
                        Image.sprite = EncounterImages[5];
                        break;
                    case WinCondition.SURVIVE:
                        encounterHoverTitle = LocalizationHandler.Localize("Battle") + " - " + LocalizationHandler.Localize("Defeat X");
                        Image.sprite = EncounterImages[6];
                        break;
                }
            }
        }

        if(RegionEncounter.EncounterType != EncounterType.SCROLL)
        {
            Image.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Reapplies every state-dependent visual; called by Setup, EnableForSelection and Disable, so
    /// changes to enabled must go through those methods to show up.
    /// </summary>
    public virtual void RefreshVisual()
    {
        SetEncounterImage();
        Glow.gameObject.SetActive(enabled);
        ParticleConstant.SetActive(enabled);
        uIShiny.enabled = enabled;
        // Badge shows only for revealed encounters that carry a reward, matching the early returns
        // in SetRewardImage.
        RewardObject.SetActive(!RegionEncounter.IsHidden && RegionEncounter.Reward != null);
    }

	/// <summary>
	/// Makes this marker pickable and remembers the callback; the controller delay below stops an
	/// instant press right after enabling.
	/// </summary>
	public void EnableForSelection(Action<EncounterMapVisual> callback = null)
	{
        Debug.Log(LocalizationHandler.Localize("[Map]") + " " + LocalizationHandler.Localize("Available encounter") + " " + RegionEncounter.DisplayName + "#" + RegionEncounter.Name + " (" +  RegionEncounter.Encounter?.DisplayName + ") " + LocalizationHandler.Localize("enabled for selection."));
        enabled = true;
		this.callback = callback;

        RefreshVisual();

        // With a controller, the coroutine blocks presses for one second and then asks the
        // navigation controller to reselect, so focus lands on the newly enabled marker.
        if(MapController.SessionController.UsesController && PersistentInputManager.IsControllerActive)
        {
            StartCoroutine(ReEnableWait());
        }
    }

    IEnumerator ReEnableWait()
    {
        dubbleButtonPressPrevention = true;
        yield return new WaitForSeconds(1);
        dubbleButtonPressPrevention = false;
        MapController.navigationController.SetCurrentSellectedObject();
    }

    public void Disable()
    {
        callback = null;
        enabled = false;

        RefreshVisual();
    }

    public virtual void OnPointerClick(PointerEventData eventData)
    {
        ButtonPressed();
    }

    /// <summary>
    /// Shared by mouse clicks and controller presses. The controller path also refuses while any UI
    /// or the dialogue canvas is open or during the enable delay.
    /// </summary>
    public void ButtonPressed()
    {
        if (!enabled)
        {
            return;
        }

        if (MapController.SessionController.UsesController && PersistentInputManager.controlerSupportActivated)
        {
            if (InputControllerManager.AnyUIopen() || dubbleButtonPressPrevention || MapController.DialogueCanvas.activeInHierarchy)
            {
                return;
            }
        }

        // Cleared before the callback runs so a second click in the same frame does nothing, and
        // the callback can safely call Disable or EnableForSelection again.
        enabled = false;
        callback?.Invoke(this);
        ParticlesBoom.SetActive(true);
        SoundController.Instance.PlayEffect(SoundClick, 1f);
        MapController.UIShake.ShakeScreenSoft();
        CharacterUI.Instance.Tooltip.ResetTooltip();
    }

    public virtual void OnPointerEnter(PointerEventData eventData)
    {
        OnHover(); 
    }

    /// <summary>
    /// Controller navigation focus counts as hover; when the session uses a controller, this marker
    /// is also recorded as the current selection.
    /// </summary>
    public void OnSelect(BaseEventData eventData)
    {
        OnHover();

        if (MapController.SessionController.UsesController)
        {
            MapController.navigationController.currentySellectedEncounter = this;
        }
    }

    /// <summary>
    /// Shows the hover frame, grows the reward badge by 25 percent and fills a tooltip. It returns
    /// early for a marker that is not enabled, and for a completed encounter when no controller is
    /// active.
    /// </summary>
    public void OnHover()
    {
        if(!PersistentInputManager.IsControllerActive && RegionEncounter == null)
        {
            return;
        }
        if (!PersistentInputManager.IsControllerActive && RegionEncounter.IsComplete || !enabled)
        {
            return;
        }

        RewardObject.transform.localScale = Vector3.one * 1.25f;

        if (RegionEncounter.IsQuest)
        {
            HoveringSelectionImage.sprite = MainQuestHoverIcon;
        }
        else
        {
            HoveringSelectionImage.sprite = SideQuestHoverIcon;
        }

        SoundController.Instance.PlayEffect(SoundHover, 0.25f);
        HoveringSelectionObject.gameObject.SetActive(true);
        if (enabled)
        {
            anim.SetBool("Hover", true);
        }

        // Hidden encounters get the hover frame and sound but no tooltip.
        if (RegionEncounter.IsHidden)
        {
            return;
        }

        // Quests show the encounter's own name and description above the reward; other encounters
        // show the type title from SetEncounterImage and the reward.
        if (RegionEncounter.IsQuest)
        {
            // The controller tooltip is anchored to this marker and uses small text sizes (12 and
            // 10); the mouse tooltip uses 24 and 22, and first hides any controller tooltip when
            // the session uses a controller.
            if (MapController.SessionController.UsesController && PersistentInputManager.IsControllerActive)
            {
                CharacterUI.Instance.Tooltip.ResetTooltip();
                MapController.navigationController.SetupTooltip(transform, "<size=12><b>" + GameDesign.GetDataCard(RegionEncounter.Encounter.Name).LocalizedDisplayName + "</b></size>",
                    GameDesign.GetDataCard(RegionEncounter.Encounter.Name).LocalizedDescription + "\n\n<size=10>"+ rewardHoverTitle + "\n<color=green>" + rewardHoverText + "</color></size>" );
                MapController.navigationController.ShowCurrentSellected(GameDesign.GetDataCard(RegionEncounter.Encounter.Name).LocalizedDisplayName);
            }
            else
            {
                if (MapController.SessionController.UsesController)
                {
                    MapController.navigationController.HideTooltip();
                }
                CharacterUI.Instance.Tooltip.SetupTooltip("<size=24><b>" + GameDesign.GetDataCard(RegionEncounter.Encounter.Name).LocalizedDisplayName + "</b></size>",
                    GameDesign.GetDataCard(RegionEncounter.Encounter.Name).LocalizedDescription + "\n\n<size=22>"+ rewardHoverTitle + "\n<color=green>" + rewardHoverText + "</color></size>" );
            }
        }
        else
        {
            if (MapController.SessionController.UsesController && PersistentInputManager.IsControllerActive)
            {
                CharacterUI.Instance.Tooltip.ResetTooltip();
                MapController.navigationController.SetupTooltip(transform, "<size=12><b>" + encounterHoverTitle + "</b></size>", "<size=10>" + rewardHoverTitle + "\n<color=green>" + rewardHoverText + "</color></size>");
                MapController.navigationController.ShowCurrentSellected(encounterHoverTitle);
            }
            else
            {
                if (MapController.SessionController.UsesController)
                {
                    MapController.navigationController.HideTooltip();
                }
                CharacterUI.Instance.Tooltip.SetupTooltip("<size=24><b>" + encounterHoverTitle + "</b></size>", "<size=22>" + rewardHoverTitle + "\n<color=green>" + rewardHoverText + "</color></size>");
            }
        }
    }

    public virtual void OnPointerExit(PointerEventData eventData)
    {
        OnExitHover();   
    }

    public void OnDeselect(BaseEventData eventData)
    {
        OnExitHover();
    }

    /// <summary>
    /// Undoes OnHover's badge scale, frame, animation and tooltip. It skips completed or disabled
    /// markers and hidden ones for the tooltip, mirroring the early returns in OnHover.
    /// </summary>
    void OnExitHover()
    { 
        if (RegionEncounter.IsComplete || !enabled)
            {
                return;
            }
            RewardObject.transform.localScale = Vector3.one;

            HoveringSelectionObject.gameObject.SetActive(false);
            if (enabled)
            {
                anim.SetBool("Hover", false);
            }

            if (RegionEncounter.IsHidden)
            {
                return;
            }

            if (CharacterUI.Instance.Tooltip)
            {
                CharacterUI.Instance.Tooltip.ResetTooltip();
            }
    }

    /// <summary>
    /// Screen-space x of the marker through the main camera, in pixels, not world units.
    /// </summary>
    public float GetMapXPosition()
    {
        return Camera.main.WorldToScreenPoint(transform.position).x;
    }
}
