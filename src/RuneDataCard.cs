/*
 * Loot card that builds a Rune from the card's rarity, category, display text and effects.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.Battle;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;

[CreateAssetMenu(menuName = "Design/Loot/Rune")]
public class RuneDataCard : LootItemDataCard
{
    public List<CompositeEffectData> Effects;
    public Rune.RuneCategory Category;

    /// <summary>
    /// ToList makes a new list, so the rune does not hold the card's list object, though the effect
    /// entries are the same.
    /// </summary>
    protected override LootItem LootItem => new Rune()
    {
        FlavorText = FlavorText,
        Rarity = Rarity,
        Category = Category,
        DisplayName = DisplayName,
        Effects = Effects.ToList()
    };
}
