/*
 * Defines an equippable loot item whose LootItem getter builds a new Item carrying its ability's
 * data, rarity and texts.
 */
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.Battle;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;

[CreateAssetMenu(menuName = "Design/Loot/Item")]
public class ItemDataCard : LootItemDataCard
{
    public AbilityDataCard ItemAbility;
    
    /// <summary>
    /// ItemAbility is read without a null check, so it must be assigned.
    /// </summary>
    protected override LootItem LootItem => new Item()
    {
        FlavorText = FlavorText,
        AbilityData = ItemAbility.DataObject as AbilityData,
        Rarity = Rarity,
        DisplayName = DisplayName,
    };
}
