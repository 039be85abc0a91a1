/*
 * Displays one reward on a gift track. Setup copies the gift's unlocked flag and level, picks the
 * item sprite or the echo sprite, replays the unlocked look without effects for gifts already
 * unlocked, builds the tooltip and refreshes the colours. EnableForUnlock marks the gift active
 * and stores a callback. Unlock runs that callback, then UnlockGift(true) grants upgrades or
 * announces the item with a popup, sound and screen shake. RefreshUI derives the colour from
 * state: unlocked takes priority over active, and anything else shows as locked.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Coffee.UIEffects;

public class RewardUIGift : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public DataCard Gift { get; private set; }

    public SessionController SessionController;
    public GiftTrackUI GiftTrackUI;
    public TextMeshProUGUI EchoAmount;
    public Image Image;
    public AudioClip UnlockSound;
    public AudioClip UnlockEchoSound;
    public AudioClip HoverSound;
    public Sprite EchoSprite;
    public Color EchoColor;
    public Sprite AbilitySprite;
    public Animator Animator;

    public GameObject Visual, Particles;
    public GameObject Tooltip;
    public TextMeshProUGUI TooltipTitle, TooltipDescription;

    string giftIdentifier;
    /// <summary>
    /// Public flag set by UnlockGift; RefreshUI reads the private unlocked field instead.
    /// </summary>
    public bool isUnlocked;
    /// <summary>
    /// Chooses between an item reward and an echo reward; Setup reads it but never sets it.
    /// </summary>
    public bool isItem;
    DataCard UnlockedItem;
    /// <summary>
    /// Fixed at 10 by Setup for non-item gifts and granted as upgrades when such a gift is newly
    /// unlocked.
    /// </summary>
    int echoAmount;

    public TMP_Text LevelText;
    public GameObject ActivePanel;

    public Color ActiveColor = Color.yellow;
    public Color UnlockedColor = Color.white;
    public Color LockedColor = Color.grey;

    public UIShiny ShineEffect;

    public Button UnlockButton;

    /// <summary>
    /// Set by EnableForUnlock and run at the start of Unlock; a later EnableForUnlock replaces it.
    /// </summary>
    Action callback;

    bool active;
    bool unlocked;
    int level;

    public void Setup(GiftTrackHandler.GiftData gift)
    {
        Particles.SetActive(false);
        // A placeholder count, overwritten below for echo gifts.
        EchoAmount.text = "?";
        EchoAmount.gameObject.SetActive(true);
        Image.gameObject.SetActive(false);
        Image.color = Color.white;
        Tooltip.SetActive(false);
        Visual.transform.localScale = new Vector3(1f, 1f, 1f);

        active = false;

        unlocked = gift.IsUnlocked;
        level = gift.Level;

        Gift = gift.Gift;

        if (isItem)
        {
            Image.sprite = gift.Gift.Sprite;
            Image.gameObject.SetActive(true);
        }
        else
        {
            echoAmount = 10;
            EchoAmount.text = string.Format("{0}", echoAmount);
            Image.sprite = EchoSprite;
            Image.color = EchoColor;
            Image.gameObject.SetActive(true);
        }

        if (unlocked)
        {
            // A false argument replays the unlocked visuals and tooltip without particles, popups,
            // sounds or screen shake.
            UnlockGift(false);
        }

        SetupTooltip();
        RefreshUI();
    }

    /// <summary>
    /// Sets Image.sprite to Gift.Sprite, which replaces the echo or ability sprite chosen earlier
    /// in Setup and SetupTooltip. The shine is reset to factor 0 and plays only while unlocked, and
    /// UnlockButton is interactable only while active.
    /// </summary>
    public void RefreshUI()
    {
        Image.sprite = Gift.Sprite;
        LevelText.text = level.ToString();
        ActivePanel.SetActive(false);
        UnlockButton.interactable = active;
        ShineEffect.Stop(true);
        ShineEffect.effectFactor = 0;

        if (unlocked)
        {
            Image.color = UnlockedColor;
            ShineEffect.Play(true);
        }
        else if (active)
        {
            Image.color = ActiveColor;
            ActivePanel.SetActive(true);
        }
        else
        {
            Image.color = LockedColor;
        }
    }

    public void EnableForUnlock(Action callback)
    {
        this.callback = callback;
        active = true;
        RefreshUI();
    }

    /// <summary>
    /// The callback runs before the state changes. Unlock then sets unlocked and clears active, so
    /// the RefreshUI that follows shows the unlocked colour and disables the button.
    /// </summary>
    public void Unlock()
    {
        if(callback != null)
            callback.Invoke();

        unlocked = true;
        active = false;
        UnlockGift(true);
        RefreshUI();
    }

    /// <summary>
    /// Particles appear only for a new unlock. When Gift is null, only the scale, the particles and
    /// isUnlocked are updated, and the reward, the animator flag and the tooltip are skipped.
    /// </summary>
    public void UnlockGift(bool isNewUnlock = false)
    {
        Particles.SetActive(false);
        if (isNewUnlock)
        {
            Particles.SetActive(true);
        }
        Visual.transform.localScale = new Vector3(1f, 1f, 1f);

        isUnlocked = true;

        if (Gift == null)
        {
            return;
        }

        if (isItem)
        {
            // An item gift with no localized name is handled as an upgrade reward and grants
            // echoAmount.
            if (Gift.LocalizedDisplayName == null || string.IsNullOrEmpty(Gift.LocalizedDisplayName))
            {
                SessionController.API.AwardUpgrades(echoAmount);

                EchoAmount.text = string.Format("{0}", echoAmount);
                EchoAmount.gameObject.SetActive(true);

                if (isNewUnlock)
                {
                    GiftTrackUI.SpawnPopup("<color=green>2x " + LocalizationHandler.Localize("Upgrades") + "!</color>");
                    SoundController.Instance.PlayEffect(UnlockSound);
                }
            }
            else
            {
                // Looks the card up by Gift.Name, shows its sprite and hides the echo count; the
                // popup uses giftIdentifier from the most recent SetupTooltip call.
                UnlockedItem = SessionController.GetDataCard(Gift.Name);
                Image.gameObject.SetActive(true);
                Image.sprite = UnlockedItem.Sprite;
                EchoAmount.gameObject.SetActive(false);

                if (isNewUnlock)
                {
                    GiftTrackUI.SpawnPopup("<color=green>" + UnlockedItem.LocalizedDisplayName + " (" + giftIdentifier + ") " + LocalizationHandler.Localize("can now be found") + "!</color>");
                    SoundController.Instance.PlayEffect(UnlockSound);
                }
            }
        }
        else
        {
            // Echo gifts grant their upgrades only on a new unlock, so replaying them from Setup
            // gives nothing.
            if (isNewUnlock)
            {
                SessionController.API.AwardUpgrades(echoAmount);
                GiftTrackUI.SpawnPopup(string.Format("<color=green>{0} {1} {2}!</color>", LocalizationHandler.Localize("Gained"), echoAmount, LocalizationHandler.Localize("Upgrades")));
                SoundController.Instance.PlayEffect(UnlockEchoSound);
            }
        }

        if (isNewUnlock)
        {
            GiftTrackUI.UIShake.ShakeScreen();
        }

        Animator.SetBool("Unlocked", true);

        SetupTooltip();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Hovering enlarges the visual by 10% and shows the tooltip; exit restores both.
        Visual.transform.localScale = new Vector3(1.1f, 1.1f, 1f);
        SoundController.Instance.PlayEffect(HoverSound, 0.5f);
        Tooltip.SetActive(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Visual.transform.localScale = new Vector3(1f, 1f, 1f);
        Tooltip.SetActive(false);
    }

    /// <summary>
    /// Picks a localized category label from the card type, and for loot cards from the runtime
    /// type of DataObject; unmatched loot gets an empty label. Ability gifts also switch the image
    /// to AbilitySprite. Gift must be set, because the else branch below reads it.
    /// </summary>
    void SetupTooltip()
    {
        if (Gift is AbilityDataCard)
        {
            giftIdentifier = LocalizationHandler.Localize("Ability");
            Image.sprite = AbilitySprite;
        }
        else if (Gift is HeroKitDataCard)
        {
            giftIdentifier = LocalizationHandler.Localize("Class");
        }
        else if (Gift is LootItemDataCard)
        {
            var lootItem = Gift as LootItemDataCard;

            switch (lootItem.DataObject)
            {
                case UntamedTactics.Overworld.Domain.GameDesign.Loot.Item _:
                    giftIdentifier = LocalizationHandler.Localize("Item");
                    break;
                
                case UntamedTactics.Overworld.Domain.GameDesign.Loot.Rune _:
                    giftIdentifier = LocalizationHandler.Localize("Rune");
                    break;
                
                case UntamedTactics.Overworld.Domain.GameDesign.Loot.Gem _:
                    giftIdentifier = LocalizationHandler.Localize("Gem");
                    break;
                
                case UntamedTactics.Overworld.Domain.GameDesign.Loot.Tome _:
                    giftIdentifier = LocalizationHandler.Localize("Tome");
                    break;
                
                case UntamedTactics.Overworld.Domain.GameDesign.Loot.Orb _:
                    giftIdentifier = LocalizationHandler.Localize("Orb");
                    break;
                
                default:
                    giftIdentifier = "";
                    break;
            }
        }


        // A separate check rather than another else-if, so an UpgradesDataCard clears the label
        // and shows its echo count as the title.
        if (Gift is UpgradesDataCard)
        {
            giftIdentifier = "";
            TooltipTitle.text = EchoAmount.text + " " + LocalizationHandler.Localize("Echoes");
            TooltipDescription.text = "<color=green>" + LocalizationHandler.Localize("RewardUIGift") + "</color>";
        }
        else
        {
            TooltipTitle.text = Gift.LocalizedDisplayName + " <color=grey>(" + giftIdentifier + ")</color>";
            TooltipDescription.text = "<color=green>" + Gift.LocalizedDescription + "</color>";
        }
    }
}
