/*
 * Builds a new Party from the starting gold and the hero cards. Each hero's DataObject is cast
 * with as, so a result that is not a Hero becomes a null entry in the list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.Battle;
using UntamedTactics.Overworld.Domain.SaveState;

[CreateAssetMenu(menuName = "Design/Party")]
public class PartyDataCard : DataCard
{
    public int StartingGold = 10;
    public List<HeroDataCard> Heroes;

    protected override DataObject Instance => new Party
    {
        Heroes = Heroes.Select(u => u.DataObject as Hero).ToList(),
        Gold = StartingGold
    };
}
