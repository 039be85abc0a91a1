/*
 * A loot asset that produces an artefact carrying the card's DisplayName and a random quantity.
 */
using Nest.Core.Util;
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;

[CreateAssetMenu(menuName = "Design/Loot/Artefact")]
public class ArtefactDataCard : LootItemDataCard
{
    [RangeInt(1, 100, ShowEditRange = true)]
    public Vector2 Amount;

    protected override LootItem LootItem => new Artefact
    {
        DisplayName = DisplayName,
        Amount = RNG.Range((int) Amount.x, (int) Amount.y + 1)
    };
}
