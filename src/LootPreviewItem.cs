/*
 * Fills one loot row. Gold shows a fixed orange label, any other item shows its rarity tinted with
 * the visualizer's rarity colour, and the icon is looked up on GameDesign by item name.
 */
using TMPro;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;
using UnityEngine;
using UnityEngine.UI;

public class LootPreviewItem : MonoBehaviour
{
    public TMP_Text LootItemText;
    public Image LootItemIcon;

    public GameDesignDataCard GameDesign;

    public void SetLootItem(LootItem item, UTVisualizer uv)
    {
        if (item is UntamedTactics.Overworld.Domain.GameDesign.Loot.GoldLoot)
        {
            // ToHtmlStringRGB returns hex digits without a leading '#', so the rich-text tag adds
            // it.
            LootItemText.text = $"<color=#{ColorUtility.ToHtmlStringRGB(General.Colors.Colors.Orange)}>Stash of Gold</color>";
        }
        else
        {
            LootItemText.text = $"<color=#{ColorUtility.ToHtmlStringRGB(uv.GetRarityColor(item.Rarity))}>{item.Rarity}</color>";
        }
        LootItemIcon.sprite = GameDesign.GetSprite(item.Name);
    }
}
