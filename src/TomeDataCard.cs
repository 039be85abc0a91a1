/*
 * Loot card that builds a Tome from its text, rarity and value modifiers, putting Effects into a
 * new list on each build.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;

[CreateAssetMenu(menuName = "Design/Loot/Tome")]
public class TomeDataCard : LootItemDataCard
{
    public List<Nest.Core.Domain.Data.ValueModifier> Effects;

    protected override LootItem LootItem => new Tome()
    {
        FlavorText = FlavorText,
        Rarity = Rarity,
        DisplayName = DisplayName,
        Effects = Effects.ToList()
    };
}
