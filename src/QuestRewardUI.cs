/*
 * Shows one reward in a panel and grants it when the player continues. An encounter reward comes
 * in through ShowReward or RerollReward, and a loot item comes in through LootItem. Each entry
 * point clears Reward, RewardLoot and Vendor first, so Continue acts only on what was shown last.
 * Continue grants through SessionController.API or opens a CharacterUI looting panel, then saves
 * the session and restores input and navigation. With a controller, the Submit action is hooked to
 * Continue once, guarded by controllerSupportConnected, and OnExit unhooks it on Continue, on
 * scene loading or on destroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.InputSystem;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;
using UntamedTactics.Overworld.Domain.GameDesign.Region;

public class QuestRewardUI : MonoBehaviour
{
    /// <summary>
    /// When true, Continue calls callbackBattle. When false and a controller is active, Continue
    /// instead returns world-map navigation to the in-region state.
    /// </summary>
    public bool InBattle;
    public GameDesignDataCard GameDesign;
    public SessionController SessionController;
    public GameObject QuestRewardPanel;
    public TMP_Text Title;
    public Image RewardIcon;
    public TMP_Text RewardCount;
    public TMP_Text RewardTitle;
    public TMP_Text RewardDetails;
    public EncounterMapVisual EncounterMapVisual;
    private RegionEncounter encounter;
    /// <summary>
    /// Set by ShowReward. Continue invokes it only on the Reward branch, after the reward is
    /// granted.
    /// </summary>
    private Action callback;
    /// <summary>
    /// Set by LootItem and may be null. Continue calls it only when InBattle is set.
    /// </summary>
    private Action<object[]> callbackBattle;
    public AudioClip RewardSound;
    public AudioClip ClickSound;
    public AudioClip RerollSound;
    public GameObject RerollButtonObject;
    /// <summary>
    /// Continue reads this only when RewardLoot is null, so a loot item always wins over an
    /// encounter reward.
    /// </summary>
    public EncounterReward Reward { get; private set; }
    public LootItem RewardLoot { get; private set; }
    public VendorWorldMap Vendor { get; private set; }
    /// <summary>
    /// True from the moment BindControllerKeys runs until OnExit. C# events keep every added
    /// delegate, so a second Submit subscription would run Continue twice per press; this flag
    /// prevents that.
    /// </summary>
    private bool controllerSupportConnected = false;

    public UiActiveCheckComponent uiActiveCheck;

    /// <summary>
    /// Fills the panel from Reward. The count badge appears only above 1: an amount of 3 shows "3",
    /// while an amount of 1 hides the badge. Reward types without a case keep the previous sprite
    /// and texts.
    /// </summary>
    private void VisualizeReward()
    {
        RewardCount.text = Reward.RewardAmount.ToString();
        RewardCount.gameObject.SetActive(Reward.RewardAmount > 1);
        // The icon tint is reset first because the data-card cases never set a colour, so a
        // previous tint such as the Upgrades colour would otherwise remain.
        RewardIcon.color = Color.white;
        switch (Reward.Type)
        {
            case EncounterReward.EncounterRewardType.Upgrades:
                // Only the Upgrades and Artefacts cases play a voice-over line.
                SoundController.Instance.PlayVoiceOver(VoiceOverCategory.Reward);
                RewardIcon.sprite = EncounterMapVisual.IconUpgrades;
                RewardIcon.color = General.Colors.Colors.Upgrades;
                // The amount is placed inside a colour tag built from the category colour. For
                // example, an amount of 5 yields a coloured "5" followed by the localized word.
                RewardTitle.text = string.Format("<color={0}>{1} {2}</color>",
                    General.Colors.Colors.GetHexCode(General.Colors.Colors.Upgrades),
                    Reward.RewardAmount, LocalizationHandler.Localize("Wisdom"));
                RewardDetails.text = "<color=green>" + LocalizationHandler.Localize("WisdomDescription") +
                                     "</color>";
                break;
            case EncounterReward.EncounterRewardType.Artefacts:
                SoundController.Instance.PlayVoiceOver(VoiceOverCategory.ArtefactReward);
                RewardIcon.sprite = EncounterMapVisual.IconArtefacts;
                RewardIcon.color = General.Colors.Colors.Artefacts;
                RewardTitle.text = string.Format("<color={0}>{1} {2}</color>",
                    General.Colors.Colors.GetHexCode(General.Colors.Colors.Artefacts),
                    Reward.RewardAmount, LocalizationHandler.Localize("Artefact"));
                RewardDetails.text = "<color=green>" + LocalizationHandler.Localize("ArtefactDescription") +
                                     "</color>";
                break;
            case EncounterReward.EncounterRewardType.Gold:
                RewardIcon.sprite = EncounterMapVisual.IconGold;
                RewardIcon.color = Color.white;
                RewardTitle.text = string.Format("<color={0}>{1} {2}</color>",
                    General.Colors.Colors.GetHexCode(General.Colors.Colors.Yellow),
                    Reward.RewardAmount, LocalizationHandler.Localize("Gold"));
                RewardDetails.text = "<color=green>" + LocalizationHandler.Localize("GoldDescription") +
                                     "</color>";
                break;
            case EncounterReward.EncounterRewardType.Gem:
                // RewardId is expected to name a GemDataCard. The as cast gives null for any other
                // card, and the next member access would then throw.
                GemDataCard gemReward = GameDesign.GetDataCard(Reward.RewardId) as GemDataCard;
                RewardIcon.sprite = GameDesign.GetSprite(Reward.RewardId);
                RewardTitle.text = "<color=" + CharacterUI.GetRarityColor(gemReward.Rarity) + ">" +
                                   gemReward.LocalizedDisplayName + "</color> (" +
                                   LocalizationHandler.Localize("Gem") + ")";
                RewardDetails.text = "<color=green>" + gemReward.LocalizedDescription + "</color>";
                break;
            case EncounterReward.EncounterRewardType.Rune:
                RuneDataCard runeReward = GameDesign.GetDataCard(Reward.RewardId) as RuneDataCard;
                RewardIcon.sprite = GameDesign.GetSprite(Reward.RewardId);
                RewardTitle.text = "<color=" + CharacterUI.GetRarityColor(runeReward.Rarity) + ">" +
                                   runeReward.LocalizedDisplayName + "</color> (" +
                                   LocalizationHandler.Localize("Rune") + ")";
                RewardDetails.text = "<color=green>" + runeReward.LocalizedDescription + "</color>";
                break;
            // Items are labelled with the localized Potion word. Their details come from the item
            // ability's formatted description, called with argument 1.
            case EncounterReward.EncounterRewardType.Item:
                ItemDataCard itemReward = GameDesign.GetDataCard(Reward.RewardId) as ItemDataCard;
                RewardIcon.sprite = GameDesign.GetSprite(Reward.RewardId);
                RewardTitle.text = "<color=" + CharacterUI.GetRarityColor(itemReward.Rarity) + ">" +
                                   itemReward.LocalizedDisplayName + "</color> (" +
                                   LocalizationHandler.Localize("Potion") + ")";
                RewardDetails.text = "<color=green>" +
                                     itemReward.ItemAbility.GetFormattedLocalisedDescription(1) + "</color>";
                break;
            case EncounterReward.EncounterRewardType.Tome:
                TomeDataCard tomeReward = GameDesign.GetDataCard(Reward.RewardId) as TomeDataCard;
                RewardIcon.sprite = GameDesign.GetSprite(Reward.RewardId);
                RewardTitle.text = "<color=" + CharacterUI.GetRarityColor(tomeReward.Rarity) + ">" +
                                   tomeReward.LocalizedDisplayName + "</color> (" +
                                   LocalizationHandler.Localize("Tome") + ")";
                RewardDetails.text = "<color=green>" + tomeReward.LocalizedDescription + "</color>";
                break;
            case EncounterReward.EncounterRewardType.Experience:
                RewardIcon.sprite = EncounterMapVisual.IconXP;
                RewardIcon.color = General.Colors.Colors.Blue;
                RewardTitle.text = string.Format("<color={0}>{1} {2}</color>",
                    General.Colors.Colors.GetHexCode(General.Colors.Colors.Blue),
                    Reward.RewardAmount, LocalizationHandler.Localize("Bonus Experience"));
                // Experience details are two localized lines joined by a newline, with no green
                // colour tag unlike the other cases.
                RewardDetails.text = LocalizationHandler.Localize("ExperienceDescription1") + "\n" +
                                     LocalizationHandler.Localize("ExperienceDescription2");
                break;
        }

        // BindControllerKeys is passed as an enumerator, so its body runs only when
        // PersistentInputManager iterates it.
        if (SessionController.UsesController && !controllerSupportConnected)
        {
            PersistentInputManager.AddToActionMap(null, BindControllerKeys());
        }
        if(uiActiveCheck != null)
        {
            uiActiveCheck.enabled = true;
        }
        // Continue later undoes this map switch with BackToLastActionMap when no other UI is open.
        PersistentInputManager.ChangeActionMapToUI();
    }

    /// <summary>
    /// Subscribes OnExit to scene loading so the Submit handler is removed if the scene changes
    /// while the panel is open. It then routes Submit to AcceptRewardCallback and yields once.
    /// </summary>
    public IEnumerator BindControllerKeys()
    {
        SceneLoader.onSceneLoading += OnExit;
        controllerSupportConnected = true;
        PersistentInputManager.s_playerInput.actions["Submit"].performed += AcceptRewardCallback;
        yield return null;
    }

    /// <summary>
    /// Unhooks only while the flag is set, so a second call, such as OnDestroy after Continue, does
    /// nothing.
    /// </summary>
    void OnExit()
    {
        if (SessionController.UsesController && controllerSupportConnected)
        {
            controllerSupportConnected = false;
            SceneLoader.onSceneLoading -= OnExit;
            PersistentInputManager.RemoveFromActionMap(null, RemoveControllerKeys());
        }
    }
    /// <summary>
    /// Keeps the Submit handler from staying on the persistent player input after this component is
    /// destroyed.
    /// </summary>
    void OnDestroy()
    {
        OnExit();
    }
    public IEnumerator RemoveControllerKeys()
    {
        PersistentInputManager.s_playerInput.actions["Submit"].performed -= AcceptRewardCallback;
        yield return null;
    }

    /// <summary>
    /// With no reward, the panel hides and the callback runs at once, so the caller continues
    /// without waiting for Continue. Otherwise the callback is stored until Continue runs.
    /// </summary>
    public void ShowReward(RegionEncounter regionEncounter, Action callback)
    {
        RewardLoot = null;
        Reward = null;
        Vendor = null;
        if (regionEncounter.Reward == null)
        {
            QuestRewardPanel.SetActive(false);
            callback?.Invoke();
            return;
        }
        QuestRewardPanel.SetActive(true);
        SoundController.Instance.PlayEffect(RewardSound);
        Reward = regionEncounter.Reward;
        this.callback = callback;
        RerollButtonObject.SetActive(SessionController.API.RewardRerollIsEnabled());
        VisualizeReward();
    }

    /// <summary>
    /// Delegates with no battle callback and sets Vendor afterwards, because the other overload
    /// clears Vendor at its start. Continue then calls ConfirmPurchase instead of restoring the
    /// action map.
    /// </summary>
    public void LootItem(LootItem item, VendorWorldMap vendor)
    {
        LootItem(item, (Action<object[]>)null);
        Vendor = vendor;
    }
    /// <summary>
    /// Returns quietly if no panel is assigned. A null item hides the panel without binding input.
    /// Only UpgradeLoot, Artefact and GoldLoot are drawn, so other LootItem types keep the icon and
    /// texts that were last shown.
    /// </summary>
    public void LootItem(LootItem item, Action<object[]> callback = null)
    {
        if (QuestRewardPanel == null)
        {
            return;
        }

        RewardLoot = null;
        Reward = null;
        Vendor = null;
        if (item == null)
        {
            QuestRewardPanel.SetActive(false);
            return;
        }

        QuestRewardPanel.SetActive(true);
        SoundController.Instance.PlayEffect(RewardSound);
        RewardLoot = item;
        callbackBattle = callback;
        RewardIcon.color = Color.white;
        // Rerolling replaces the reward with an encounter reward, so it is offered only through
        // ShowReward.
        RerollButtonObject.SetActive(false);
        if (item is UpgradeLoot)
        {
            int amount = (item as UpgradeLoot).Amount;
            RewardIcon.sprite = EncounterMapVisual.IconUpgrades;
            RewardIcon.color = General.Colors.Colors.Upgrades;
            RewardTitle.text = string.Format("<color={0}>{1} {2}</color>", General.Colors.Colors.GetHexCode(General.Colors.Colors.Upgrades), amount, LocalizationHandler.Localize("Wisdom"));
            RewardDetails.text = "<color=green>" + LocalizationHandler.Localize("WisdomDescription") + "</color>";
            RewardCount.text = amount.ToString();
            RewardCount.gameObject.SetActive(amount > 1);
        }
        else if (item is Artefact)
        {
            int amount = (item as Artefact).Amount;
            RewardIcon.sprite = EncounterMapVisual.IconArtefacts;
            RewardIcon.color = General.Colors.Colors.Artefacts;
            RewardTitle.text = string.Format("<color={0}>{1} {2}</color>", General.Colors.Colors.GetHexCode(General.Colors.Colors.Artefacts), (item as Artefact).Amount, LocalizationHandler.Localize("Artefact"));
            RewardDetails.text = "<color=green>" + LocalizationHandler.Localize("ArtefactDescription") + "</color>";
            RewardCount.text = amount.ToString();
            RewardCount.gameObject.SetActive(amount > 1);
        }
        else if (item is GoldLoot)
        {
            int amount = (item as GoldLoot).Amount;
            RewardIcon.sprite = EncounterMapVisual.IconGold;
            RewardIcon.color = Color.white;
            RewardTitle.text = string.Format("<color={0}>{1} {2}</color>", General.Colors.Colors.GetHexCode(General.Colors.Colors.Yellow), (item as GoldLoot).Amount, LocalizationHandler.Localize("Gold"));
            RewardDetails.text = "<color=green>" + LocalizationHandler.Localize("GoldDescription") + "</color>";
            RewardCount.text = amount.ToString();
            RewardCount.gameObject.SetActive(amount > 1);
        }

        // Only this path sets Title, so ShowReward keeps whatever title text is already there. The
        // ?? guards against a null localization result.
        Title.text = LocalizationHandler.Localize("GAINED") ?? "";
        if (uiActiveCheck != null)
        { 
            uiActiveCheck.enabled = true;
        }
        // As in VisualizeReward, the flag stops a second Submit handler when LootItem runs again
        // before Continue.
        if (SessionController.UsesController && !controllerSupportConnected)
        {
            PersistentInputManager.AddToActionMap(null, BindControllerKeys());
        }
        PersistentInputManager.ChangeActionMapToUI();
    }

    void AcceptRewardCallback(InputAction.CallbackContext context)
    {
        Continue();
    }
    public void Continue()
    {
        // Unhooks Submit before granting, so later presses cannot run Continue again for the same
        // reward.
        OnExit();
        // The entry points clear the other fields, so normally only one of RewardLoot and Reward
        // is set here.
        if (RewardLoot != null)
        {
            if (RewardLoot is UpgradeLoot)
            {
                SessionController.API.AwardUpgrades((RewardLoot as UpgradeLoot).Amount);
            }
            else if (RewardLoot is Artefact)
            {
                SessionController.API.AwardArtefacts((RewardLoot as Artefact).Amount);
            }
            else if (RewardLoot is GoldLoot)
            {
                SessionController.API.AwardGold((RewardLoot as GoldLoot).Amount, true);
            }
        }
        else if (Reward != null)
        {
            switch (Reward.Type)
            {
                case EncounterReward.EncounterRewardType.Upgrades:
                    SessionController.API.AwardUpgrades(Reward.RewardAmount);
                    break;
                case EncounterReward.EncounterRewardType.Artefacts:
                    SessionController.API.AwardArtefacts(Reward.RewardAmount);
                    break;
                case EncounterReward.EncounterRewardType.Gold:
                    SessionController.API.AwardGold(Reward.RewardAmount, true);
                    break;
                // Gem, rune, item and tome rewards are not granted directly. The matching
                // CharacterUI looting panel is initialized with the card's domain object.
                case EncounterReward.EncounterRewardType.Gem:
                    GemDataCard gemReward = GameDesign.GetDataCard(Reward.RewardId) as GemDataCard;
                    CharacterUI.Instance.GemLootingUI.Initialize(gemReward.DataObject as UntamedTactics.Overworld.Domain.GameDesign.Loot.Gem);
                    break;
                case EncounterReward.EncounterRewardType.Rune:
                    RuneDataCard runeReward = GameDesign.GetDataCard(Reward.RewardId) as RuneDataCard;
                    CharacterUI.Instance.RuneLootingUI.Initialize(runeReward.DataObject as UntamedTactics.Overworld.Domain.GameDesign.Loot.Rune);
                    break;
                case EncounterReward.EncounterRewardType.Item:
                    ItemDataCard itemReward = GameDesign.GetDataCard(Reward.RewardId) as ItemDataCard;
                    CharacterUI.Instance.ItemLootingUI.Initialize(itemReward.DataObject as UntamedTactics.Overworld.Domain.GameDesign.Loot.Item);
                    break;
                case EncounterReward.EncounterRewardType.Tome:
                    TomeDataCard tomeReward = GameDesign.GetDataCard(Reward.RewardId) as TomeDataCard;
                    CharacterUI.Instance.TomeLootingUI.Initialize(
                        tomeReward.DataObject as
                            UntamedTactics.Overworld.Domain.GameDesign.Loot.Tome);
                    break;
                case EncounterReward.EncounterRewardType.Experience:
                    SessionController.API.GainExperience(Reward.RewardAmount);
                    break;
            }
            // The click sound and callback belong only to the Reward branch. The loot path reports
            // back through callbackBattle instead.
            SoundController.Instance.PlayEffect(ClickSound);

            callback?.Invoke();
        }
        // The session is saved on every Continue, even when neither reward field is set.
        SessionController.SaveSession();

        // After a vendor purchase, the action map is left as it is. Otherwise the previous map is
        // restored, and uiActiveCheck disabled, only when a controller is used and active and no
        // other UI is open.
        if (Vendor != null)
        {
            Vendor.ConfirmPurchase();
        }
        else if(SessionController.UsesController && PersistentInputManager.IsControllerActive && !InputControllerManager.AnyUIopen())
        {
            if(uiActiveCheck != null)
            { 
                uiActiveCheck.enabled = false;
            }
            PersistentInputManager.BackToLastActionMap();
        }

        if (InBattle && callbackBattle != null)
        {
            // The battle callback always receives a two-element array of 0 and an empty string.
            callbackBattle(new object[] { 0, "" });
        }
        // Reselects a world-map object so controller navigation resumes inside the region after
        // the panel closes.
        if (SessionController.UsesController && !InBattle && WorldmapNavigationController.s_instance != null && PersistentInputManager.IsControllerActive)
        {
            WorldmapNavigationController.s_instance.currentState = WorldmapNavigationController.worldmapState.insideRegion;
            WorldmapNavigationController.s_instance.SetCurrentSellectedObject();
        }
        // The panel is hidden last, after every callback has run.
        QuestRewardPanel.SetActive(false);
    }
    void RerollRewardCallback(InputAction.CallbackContext context)
    {
        RerollReward();
    }
    /// <summary>
    /// Clears the current reward, informs the API of the reroll and generates a new Random reward
    /// of Common rarity. The stored callback from ShowReward is kept, so Continue still invokes it.
    /// The reroll button's visibility is checked again afterwards, so it hides once the API reports
    /// rerolling disabled.
    /// </summary>
    public void RerollReward()
    {
        RewardLoot = null;
        Reward = null;
        Vendor = null;
        SessionController.API.RewardReroll();
        EncounterReward reward = SessionController.API.LootController.GenerateEncounterReward(EncounterReward.EncounterRewardType.Random, Rarity.Common);
        Reward = reward;
        // Calling VisualizeReward again does not add a second Submit handler, because
        // controllerSupportConnected is already set.
        VisualizeReward();
        SoundController.Instance.PlayEffect(RerollSound);
        RerollButtonObject.SetActive(SessionController.API.RewardRerollIsEnabled());
    }
}
