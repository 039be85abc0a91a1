/*
 * Rolls an upgrade amount from Amount; components are cast to int, so (2.7, 5.2) gives
 * RNG.Range(2, 6).
 */
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;
using Nest.Core.Util;

[CreateAssetMenu(menuName = "Design/Loot/Upgrades")]
public class UpgradesDataCard : LootItemDataCard
{
    [RangeInt(1, 100, ShowEditRange = true)]
    public Vector2 Amount;

    protected override LootItem LootItem => new UpgradeLoot()
    {
        DisplayName = DisplayName,
        Amount = RNG.Range((int)Amount.x, (int)Amount.y + 1)
    };
}
