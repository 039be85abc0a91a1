/*
 * Makes gold loot whose amount is rolled anew on every read: Amount.x and Amount.y are truncated
 * to ints and passed as RNG.Range(x, y + 1), so 5 and 10 give RNG.Range(5, 11).
 */
using System;
using Nest.Core.Util;
using UnityEngine;
using UntamedTactics;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;
using UntamedTactics.Domain.Ability;
using UntamedTactics.Overworld.Domain.GameDesign;

[CreateAssetMenu(menuName = "Design/Loot/Gold")]
public class GoldDataCard : LootItemDataCard
{
    [RangeInt(1, 100, ShowEditRange = true)]
    public Vector2 Amount;
    protected override LootItem LootItem => new GoldLoot
    {
        DisplayName = DisplayName,
        Amount = RNG.Range((int) Amount.x, (int) Amount.y + 1),
    };
}
