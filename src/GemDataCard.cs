/*
 * Builds a Gem loot item from the card's effect list, optional status effect, ability tag filters
 * and category, creating a new Gem on every read.
 */
using System.Collections.Generic;
using System.Linq;
using Nest.Core.Util;
using UnityEngine;
using UntamedTactics;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;
using UntamedTactics.Domain.Ability;
using UntamedTactics.Overworld.Domain.GameDesign;

[CreateAssetMenu(menuName = "Design/Loot/Gem")]
public class GemDataCard : LootItemDataCard
{
    public List<Gem.GemEffect> Effects = new List<Gem.GemEffect>();
    public AbilityDataCard.StatusEffectSetup AppliedStatusEffect;
    public List<Tags> ExcludedAbilityTags = new List<Tags>();
    public List<Tags> RequiredAbilityTags = new List<Tags>();
    public Gem.GemCategory Category;

    /// <summary>
    /// Effects is copied with ToList, so the gem's list is separate from the card's. The status
    /// effect is set only when the setup and its StatusEffect both exist, and tags become strings
    /// through ToString.
    /// </summary>
    protected override LootItem LootItem => new Gem()
    {
        FlavorText = FlavorText,
        Rarity = Rarity,
        AppliedEffects = Effects.ToList(),
        AppliedStatusEffect = AppliedStatusEffect == null || AppliedStatusEffect.StatusEffect == null
            ? null
            : new StatusEffectInflict
            {
                InflictChance = AppliedStatusEffect.InflictChance,
                StatusEffect = AppliedStatusEffect.StatusEffect.DataObject,
            },
        Category = Category,
        ExcludedAbilityTags = ExcludedAbilityTags.Select(t => t.ToString()).ToList(), 
        RequiredAbilityTags = RequiredAbilityTags.Select(t => t.ToString()).ToList(),
    };
}
