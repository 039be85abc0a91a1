/*
 * An ability asset that stands for a pool; reading Instance picks one listed ability at random and
 * returns that ability's data object.
 */
using System.Collections.Generic;
using Nest.Core.Util;
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign;

[CreateAssetMenu(menuName = "Design/Ability/Ability Pool")]
public class AbilityPoolDataCard : AbilityDataCard
{
    public List<AbilityDataCard> Abilities;

    protected override bool AddMetaData => false;
    /// <summary>
    /// The integer Random.Range excludes its upper bound, so the index runs from 0 to Count - 1; an
    /// empty list makes the indexer throw.
    /// </summary>
    protected override DataObject Instance => Abilities[UnityEngine.Random.Range(0,Abilities.Count)].DataObject;
}
