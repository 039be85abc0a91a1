/*
 * Asset that creates a new Orb loot item on each read, carrying over its flavor text, rarity and
 * display name.
 */
using UnityEngine;

using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;

[CreateAssetMenu(menuName = "Design/Loot/Orb of Advancement")]
public class OrbDataCard : LootItemDataCard
{
    protected override LootItem LootItem => new Orb
    {
        FlavorText = FlavorText,
        Rarity = Rarity,
        DisplayName = DisplayName,
    };
}
