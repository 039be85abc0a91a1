/*
 * A unit card whose Instance picks a card from UnitPool at random on each read and returns that
 * card's DataObject.
 */
using System.Collections.Generic;
using Nest.Core.Util;
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign;

[CreateAssetMenu(menuName = "Design/PG/Unit (Pool)")]
public class PGUnit : UnitDataCard
{
    public List<UnitDataCard> UnitPool;

    protected override bool AddMetaData => false;

    protected override DataObject Instance => UnitPool[RNG.Range(0, UnitPool.Count)].DataObject;
}
