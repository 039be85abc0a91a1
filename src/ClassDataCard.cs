/*
 * Defines a hero class design asset that converts into a HeroClass holding a rune pool, an ability
 * pool and a reaction ability. Each rune and ability data object is stamped with the class's
 * DisplayName as its Specialization before it is stored.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UntamedTactics.Domain.Ability;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.Battle;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;
using static UntamedTactics.Overworld.Domain.GameDesign.Battle.HeroClass;

[CreateAssetMenu(menuName = "Design/Hero Class")]
public class ClassDataCard : DataCard
{
    protected override DataObject Instance => new HeroClass() {
        RunePool = Runes.Select(p => {
            var instance = p.DataObject as Rune;
            instance.UpdateValue("Specialization", DisplayName);
            return instance;
        }).ToList(),
        AbilityPool = AbilityPool.Where(a=>a != null).Select(a => {
            // Each ability also gets DisplayName appended to its tag list, which is read with
            // ValueOf and written back with UpdateValue. Null ability entries are skipped.
            var abilityEntity = a.DataObject as AbilityData;
            var tags = abilityEntity.ValueOf<List<string>>(Attr.Tags.ToString());
            tags.Add(DisplayName);
            abilityEntity.UpdateValue(Attr.Tags.ToString(), tags);
            abilityEntity.UpdateValue("Specialization", DisplayName);
            return a.DataObject as AbilityData;
        }).ToList(),
        Reaction = Reaction?.DataObject as AbilityData
    };

    public List<AbilityDataCard> AbilityPool;
    public List<RuneDataCard> Runes;
    /// <summary>
    /// The reaction ability is converted without the Specialization or tag changes.
    /// </summary>
    public AbilityDataCard Reaction;
}
