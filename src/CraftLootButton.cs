/*
 * Shows one craftable rune or gem for the altar and crafts it on click. SetupButton stores the
 * item, looks up its data card and sprite, builds a coloured title, and reads the cost from the
 * altar, disabling the button when the altar's artefacts fall short. LootItem checks the cost
 * again and hands the item to the altar's matching craft method.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;

public class CraftLootButton : MonoBehaviour
{
    public TextMeshProUGUI TitleText;
    public Button Button;
    public Image Icon;
    public TextMeshProUGUI CostText;

    /// <summary>
    /// Set only by SetupButton; LootItem does nothing until it has been set.
    /// </summary>
    private LootItem Loot;
    public LootItemDataCard LootDataCard;
    public AltarOfMysteries AltarOfMysteries;
    /// <summary>
    /// Cached at setup, so LootItem compares the current artefacts against this value rather than
    /// asking the altar again.
    /// </summary>
    int cost;

    #region Setup Methods
    public void SetupButton(LootItem loot)
    {
        if (loot == null)
        {
            return;
        }

        Loot = loot;
        LootDataCard = AltarOfMysteries.SessionController.GameDesignCard.GetDataCard(Loot.Name) as LootItemDataCard;
        var sprite = AltarOfMysteries.SessionController.GetSprite(Loot.Name);
        if (sprite != null)
        {
            Icon.sprite = sprite;
        }

        // Rune and gem titles are built the same way: rarity colour tag, name, grey category in
        // brackets, then the description in green. Other loot types keep the existing title.
        if (loot is UntamedTactics.Overworld.Domain.GameDesign.Loot.Rune)
        {
            TitleText.text = RuneLootingUI.GetRarityColor(Loot.Rarity) + LootDataCard.LocalizedDisplayName + "</color> <color=grey>["
                + LocalizationHandler.Localize((loot as UntamedTactics.Overworld.Domain.GameDesign.Loot.Rune).Category.ToString()) + "]</color>" + "\n<color=green>" + LootDataCard.GetFormattedLocalisedDescriptionNoRange(1) + "</color>";
        }
        else if (loot is UntamedTactics.Overworld.Domain.GameDesign.Loot.Gem)
        {
            TitleText.text = RuneLootingUI.GetRarityColor(Loot.Rarity) + LootDataCard.LocalizedDisplayName + "</color> <color=grey>["
                + LocalizationHandler.Localize((loot as UntamedTactics.Overworld.Domain.GameDesign.Loot.Gem).Category.ToString()) + "]</color>" + "\n<color=green>" + LootDataCard.GetFormattedLocalisedDescriptionNoRange(1) + "</color>";
        }
        cost = AltarOfMysteries.GetRarityCost(loot);
        CostText.text = $"{cost}";
        if (AltarOfMysteries.currentArtefacts < cost)
        {
            // Turning the Button component off stops it handling clicks while the altar cannot
            // pay.
            Button.enabled = false;
        }
        else
        {
            Button.enabled = true;
        }

    }

    #endregion

    #region Functionality
    public void LootItem()
    {
        if (AltarOfMysteries.currentArtefacts >= cost)
        {
            if (Loot == null)
            {
                return;
            }

            // Type-pattern switch; loot that is neither a rune nor a gem is ignored.
            switch (Loot)
            {
                case UntamedTactics.Overworld.Domain.GameDesign.Loot.Rune rune:
                    AltarOfMysteries.CraftRune(rune);
                    break;
                case UntamedTactics.Overworld.Domain.GameDesign.Loot.Gem gem:
                    AltarOfMysteries.CraftGem(gem);
                    break;
            }
        }

    }
    #endregion
}
