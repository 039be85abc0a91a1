/*
 * Defines a designer-edited ability asset and turns its inspector fields into a runtime ability
 * data object. The Instance getter builds a new AbilityData and writes each design value under a
 * string key made from an Attr or AIAttr enum name. Vector2 fields hold a minimum in x and a
 * maximum in y, and each becomes two integer entries. AbilityTags derives a tag list from the same
 * fields and is stored on the object too, so changing a field can alter both gameplay values and
 * tags. Status effect setups for targets and for the caster are filtered and turned into inflict
 * entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nest.Core.Domain.Data;
using Nest.Core.Util;
using UnityEngine;
using UntamedTactics.Domain.Ability;
using UntamedTactics.Domain.StatusEffect;
using UntamedTactics.Domain.Tile;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.Battle;

/// <summary>
/// CreateAssetMenu lets designers create this asset from Unity's Create menu under
/// Design/Ability/Ability.
/// </summary>
[CreateAssetMenu(menuName = "Design/Ability/Ability")]
public class AbilityDataCard : DataCard
{
    public VisualSequence EffectOnSelf;
    public VisualSequence EffectOnCentralTile;
    public VisualSequence EffectOnAffectedTiles;
    public VisualSequence EffectOnTarget;
    public VisualSequence Projectile;
    public VisualSequence ProjectileAllTiles;
    public bool hasCastAnimation = false;
    public AbilityCategory Category = AbilityCategory.Basic;
    /// <summary>
    /// Written as ChargesLeft; AbilityTags adds the Charges tag only above zero, so both -1 and 0
    /// get no tag.
    /// </summary>
    [Range(-1, 5)]
    [Tooltip("How many times this ability can be cast per combat. -1 is Infinite.")]
    public int Charges = -1;
    public bool IsHeroAbility = true;
    [Range(-1, 5)]
    public int PowerCost = 0;
    [Range(0, 5)]
    [Tooltip("Only for NPCs.")]
    public int Cooldown = 0;
    [Range(0, 5)]
    [Tooltip("Only for NPCs.")]
    public int InitialCooldown = 0;
    /// <summary>
    /// Both score bonuses are written under AIAttr keys rather than Attr keys.
    /// </summary>
    public double ScoreBonus = 0;
    public double ScoreBonusPerEnemy= 0;
    public PatternType PatternType = PatternType.Single;
    [Range(0, 10)]
    [Tooltip("Shortcode [CastRange]")]
    public int CastRange = 0;
    [Range(0, 10)]
    [Tooltip("Shortcode [EffectRange]")]
    public int EffectRange = 0;
    /// <summary>
    /// Written under the SelectRandomTargetCount key.
    /// </summary>
    [Range(1, 5)]
    [Tooltip("Shortcode [RandomTargetsCount]")]
    public int RandomTargetsCount = 0;
    [Range(0, 5)]
    [Tooltip("Shortcode [PushAmount]")]
    public int PushAmount = 0;
    [Range(0, 5)]
    [Tooltip("Shortcode [PullAmount]")]
    public int PullAmount = 0;
    public bool MovesCaster = false;
    public bool TeleportsCaster;
    public bool SwapsPositions = false;
    public bool Piercing = false;
    public bool CanTargetEmptyTile = true;
    [Tooltip("If ability can target self")]
    public bool TargetsSelf = true;
    public bool TargetsAllies = true;
    public bool TargetsEnemies = true;
    [Tooltip("If ability affects self")]
    public bool AffectsSelf = true;
    public bool AffectsAllies = true;
    public bool AffectsEnemies = true;
    public bool AffectsObstacles = true;
    /// <summary>
    /// x is the minimum and y the maximum attack count, both truncated to int; a y above 1 adds the
    /// MultiTarget tag.
    /// </summary>
    [Tooltip("Shortcode [NumberOfAttacks]")]
    [RangeInt(1, 10, ShowEditRange = true)]
    public Vector2 NumberOfAttacks = new Vector2(1, 1);
    /// <summary>
    /// Only the y (maximum) of each damage range is checked for tags, so (0, 5) still yields both
    /// Damage and DamagePhysical.
    /// </summary>
    [RangeInt(0,200, ShowEditRange = true)]
    public Vector2 DamagePhysical = Vector2.zero;
    [RangeInt(0,200, ShowEditRange = true)]
    public Vector2 DamageElemental = Vector2.zero;
    [RangeInt(0,200, ShowEditRange = true)]
    public Vector2 DamageMental = Vector2.zero;
    public bool PureDamage = false;
    [RangeInt(0, 200, ShowEditRange = true)]
    public Vector2 Heal = Vector2.zero;
    [Tooltip("Critical chance bonus (on top of unit's base crit) [35 = 35%]")]
    [Range(0, 100)]
    public int CritChanceBonus;
    /// <summary>
    /// Per the tooltip, 35 means 135% critical damage.
    /// </summary>
    [Tooltip("Critical damage bonus (on top of unit's base crit) [35 = 135%]")]
    [Range(0, 100)]
    public int CritDamageBonus;
    [RangeInt(0, 200, ShowEditRange = true)]
    public Vector2 HealOnSelf = Vector2.zero;
    /// <summary>
    /// Only this target list decides the Buff and Debuff tags; StatusEffectsSelf does not.
    /// </summary>
    public List<StatusEffectSetup> StatusEffects = new List<StatusEffectSetup>();
    public List<StatusEffectSetup> StatusEffectsSelf = new List<StatusEffectSetup>();
    public bool GainGold;
    public bool ClearsDebuffs;
    public bool ClearsBuffs;
    public bool ClearsRandomBuff;
    public bool ClearsRandomDebuff;
    public UnitDataCard SummonedUnit;
    public ObstacleDataCard SummonedObstacle;
    /// <summary>
    /// AbilityTags treats both Flat and Undefined as no transformation.
    /// </summary>
    public TileType TransformIntoTile;
    /// <summary>
    /// Merged with Union, so a tag that the fields already produce is not repeated.
    /// </summary>
    public List<string> ExtraTags = new List<string>();

    /// <summary>
    /// Rebuilt on every read from the current field values, so nothing is cached.
    /// </summary>
    public List<string> AbilityTags
    {
        get
        {
            var tags = new List<string>();
            if (PushAmount > 0)
                tags.Add(Tags.Push.ToString());
            if (PullAmount > 0)
                tags.Add(Tags.Pull.ToString());
            if (Heal.y > 0 || HealOnSelf.y > 0)
                tags.Add(Tags.Heal.ToString());
            if (Charges > 0)
                tags.Add(Tags.Charges.ToString());
            if (DamageElemental.y > 0 || DamagePhysical.y > 0 || DamageMental.y > 0)
                tags.Add(Tags.Damage.ToString());
            if (ClearsDebuffs)
                tags.Add(Tags.Cleanse.ToString());
            if (PatternType == PatternType.VerticalLine || PatternType == PatternType.HorizontalLine)
                tags.Add(Tags.Line.ToString());
            // Example: Single with CastRange 3 gives Ranged, and CastRange 0 gives Self. Single
            // with CastRange 1, or any other pattern with CastRange above 0, gives Melee; for
            // instance HorizontalLine with CastRange 4.
            if (PatternType == PatternType.Single && CastRange > 1)
                tags.Add(Tags.Ranged.ToString());
            else if (CastRange == 0)
                tags.Add(Tags.Self.ToString());
            else
                tags.Add(Tags.Melee.ToString());
            // After the branch above, this can only fire for CastRange 0 with damage, which gives
            // a damaging self-cast both Self and Melee.
            if (CastRange <= 1 && !tags.Contains(Tags.Melee.ToString()) &&
                (DamageElemental.y > 0 || DamagePhysical.y > 0 || DamageMental.y > 0))
                tags.Add(Tags.Melee.ToString());
            if (EffectRange > 0)
                tags.Add(Tags.AOE.ToString());
            if (EffectRange > 1 && CastRange == 0 && tags.Contains(Tags.Melee.ToString()))
                tags.Remove(Tags.Melee.ToString());
            if (DamageElemental.y > 0)
                tags.Add(Tags.DamageElemental.ToString());
            if (DamagePhysical.y > 0)
                tags.Add(Tags.DamagePhysical.ToString());
            if (DamageMental.y > 0)
                tags.Add(Tags.DamageMental.ToString());
            if (MovesCaster || TeleportsCaster || SwapsPositions)
                tags.Add(Tags.Move.ToString());
            if (NumberOfAttacks.y > 1)
                tags.Add(Tags.MultiTarget.ToString());
            // If both summons are set, only the unit's tags are added, though Instance writes both
            // summon entries.
            if (SummonedUnit != null)
            {
                tags.Add(Tags.Summon.ToString());
                tags.Add(Tags.SummonUnit.ToString());
            }
            else if (SummonedObstacle != null)
            {
                tags.Add(Tags.Summon.ToString());
                tags.Add(Tags.SummonObstacle.ToString());
            }
            if (TransformIntoTile != TileType.Flat && TransformIntoTile != TileType.Undefined)
                tags.Add(Tags.TransformTile.ToString());
            if (Piercing)
                tags.Add(Tags.Piercing.ToString());
            // Entries without a status effect card are ignored; one ability can get both Buff and
            // Debuff.
            if (StatusEffects.Exists(SE => SE.StatusEffect != null && SE.StatusEffect.IsBeneficial))
                tags.Add(Tags.Buff.ToString());
            if (StatusEffects.Exists(SE => SE.StatusEffect != null && !SE.StatusEffect.IsBeneficial))
                tags.Add(Tags.Debuff.ToString());
            return tags.Union(ExtraTags).ToList();
        }
    }

    /// <summary>
    /// Each read builds a new AbilityData from the current field values.
    /// </summary>
    protected override DataObject Instance {
        get {
            // Only Name and DisplayName are set directly; every other value goes through
            // UpdateValue keyed by an enum name.
            var ability = new AbilityData() {Name = Name, DisplayName = DisplayName};
            ability.UpdateValue(Attr.PatternType.ToString(), PatternType);
            ability.UpdateValue(Attr.CastRange.ToString(),
                CastRange);
            ability.UpdateValue(Attr.EffectRange.ToString(),
                EffectRange);
            // The float range ends are truncated to int, so a min and max pair becomes two
            // separate entries.
            ability.UpdateValue(Attr.DamageMinPhysical.ToString(),
                (int) DamagePhysical.x);
            ability.UpdateValue(Attr.DamageMaxPhysical.ToString(),
                (int) DamagePhysical.y);
            ability.UpdateValue(Attr.DamageMinElemental.ToString(),
                (int) DamageElemental.x);
            ability.UpdateValue(Attr.DamageMaxElemental.ToString(),
                (int) DamageElemental.y);
            ability.UpdateValue(Attr.DamageMinMental.ToString(),
                (int) DamageMental.x);
            ability.UpdateValue(Attr.DamageMaxMental.ToString(),
                (int) DamageMental.y);
            ability.UpdateValue(Attr.HealMin.ToString(),
                (int) Heal.x);
            ability.UpdateValue(Attr.HealMax.ToString(),
                (int) Heal.y);
            ability.UpdateValue(Attr.AffectsObstacles.ToString(),
                AffectsObstacles);
            ability.UpdateValue(Attr.SelfHealMin.ToString(),
                (int) HealOnSelf.x);
            ability.UpdateValue(Attr.SelfHealMax.ToString(),
                (int) HealOnSelf.y);
            ability.UpdateValue(Attr.TargetsSelf.ToString(),
                TargetsSelf);
            ability.UpdateValue(Attr.AffectsSelf.ToString(),
                AffectsSelf);
            ability.UpdateValue(Attr.AffectsAllies.ToString(),
                AffectsAllies);
            ability.UpdateValue(Attr.CanTargetEmptyTile.ToString(),
                CanTargetEmptyTile);
            ability.UpdateValue(Attr.TargetsAllies.ToString(),
                TargetsAllies);
            ability.UpdateValue(Attr.TargetsEnemies.ToString(),
                TargetsEnemies);
            ability.UpdateValue(Attr.AffectsEnemies.ToString(),
                AffectsEnemies);
            // Summon entries are written only when a card is assigned; the as cast yields null if
            // the card's DataObject is not of that type.
            if (SummonedUnit != null)
                ability.UpdateValue(Attr.SummonedUnit.ToString(),
                    (SummonedUnit.DataObject as UntamedTactics.Overworld.Domain.GameDesign.Unit));
            if (SummonedObstacle != null)
                ability.UpdateValue(Attr.SummonedObstacle.ToString(),
                    (SummonedObstacle.DataObject as UntamedTactics.Overworld.Domain.GameDesign.Battle.Obstacle));
            ability.UpdateValue(Attr.ClearsDebuffs.ToString(),
                ClearsDebuffs);
            ability.UpdateValue(Attr.ClearsRandomBuff.ToString(),
                ClearsRandomBuff);
            ability.UpdateValue(Attr.ClearsRandomDebuff.ToString(),
                ClearsRandomDebuff);
            ability.UpdateValue(Attr.ClearsBuffs.ToString(),
                ClearsBuffs);
            ability.UpdateValue(Attr.ChargesLeft.ToString(),
                Charges);
            ability.UpdateValue(Attr.Category.ToString(),
                (int) Category);
            ability.UpdateValue(Attr.MovesCaster.ToString(),
                MovesCaster);
            ability.UpdateValue(Attr.TeleportsCaster.ToString(),
                TeleportsCaster);
            ability.UpdateValue(Attr.SwapsPositions.ToString(),
                SwapsPositions);
            // Piercing is stored as 1 or 0, unlike the other flags, which are stored as bools.
            ability.UpdateValue(Attr.Piercing.ToString(),
                Piercing ? 1 : 0);
            ability.UpdateValue(Attr.PushAmount.ToString(),
                PushAmount);
            ability.UpdateValue(Attr.PullAmount.ToString(),
                PullAmount);
            ability.UpdateValue(Attr.CritChanceBonus.ToString(),
                CritChanceBonus);
            ability.UpdateValue(Attr.CritDamageBonus.ToString(),
                CritDamageBonus);
            ability.UpdateValue(Attr.Cooldown.ToString(),
                Cooldown);
            ability.UpdateValue(Attr.PowerCost.ToString(),
                PowerCost);
            ability.UpdateValue(Attr.GainGold.ToString(),
                GainGold);
            ability.UpdateValue(Attr.PureDamage.ToString(),
                PureDamage);
            ability.UpdateValue(Attr.InitialCooldown.ToString(),
                InitialCooldown);
            ability.UpdateValue(Attr.SelectRandomTargetCount.ToString(),
                RandomTargetsCount);
            ability.UpdateValue(Attr.NumberOfAttacksMin.ToString(), (int)NumberOfAttacks.x);
            ability.UpdateValue(Attr.NumberOfAttacksMax.ToString(), (int)NumberOfAttacks.y);
            ability.UpdateValue(AIAttr.ScoreBonus.ToString(),
                ScoreBonus);
            ability.UpdateValue(Attr.TransformIntoTile.ToString(),
                TransformIntoTile);
            // Assets is always written as an empty string.
            ability.UpdateValue(Attr.Assets.ToString(), "");
            ability.UpdateValue(AIAttr.ScoreBonusPerEnemy.ToString(),
                ScoreBonusPerEnemy);
            // Tags are computed from the same field values just written above.
            ability.UpdateValue(Attr.AbilityTags.ToString(), AbilityTags);
            // Entries are dropped when null, when they lack a status effect card, or when
            // InflictChance is 0. Each kept entry takes the card's DataObject and, with
            // OverrideDuration set, overwrites its Duration value.
            var damageEffects = StatusEffects
                .Where(b => b != null && b.StatusEffect != null && b.InflictChance > 0)
                .Select(b =>
                {
                    var statusEffect = b.StatusEffect.DataObject;
                    if (b.OverrideDuration) // Duration
                        statusEffect.UpdateValue(StatusAttr.Duration.ToString(), b.Duration);

                    return new StatusEffectInflict
                    {
                        InflictChance = b.InflictChance,
                        StatusEffect = statusEffect
                    };
                }).ToList();
            // The key is written only when at least one entry survives, so its absence means the
            // ability inflicts nothing.
            if (damageEffects.Any())
                ability.UpdateValue(Attr.StatusEffectsInflict.ToString(), damageEffects);

            // Same filtering and duration override for effects on the caster, stored under
            // SelfStatusEffectsInflict.
            var selfEffects = StatusEffectsSelf
                .Where(b => b != null && b.StatusEffect != null && b.InflictChance > 0)
                .Select(b =>
                {
                    var statusEffect = b.StatusEffect.DataObject;
                    if (b.OverrideDuration) // Duration
                        statusEffect.UpdateValue(StatusAttr.Duration.ToString(), b.Duration);

                    return new StatusEffectInflict
                    {
                        InflictChance = b.InflictChance,
                        StatusEffect = statusEffect
                    };
                }).ToList();
            if (selfEffects.Any())
                ability.UpdateValue(Attr.SelfStatusEffectsInflict.ToString(), selfEffects);


            return ability;
        }
    }

    /// <summary>
    /// Serializable so Unity can show and save these entries in inspector lists. InflictChance 0
    /// drops the entry, and Duration is used only when OverrideDuration is set.
    /// </summary>
    [Serializable]
    public class StatusEffectSetup
    {
        [Range(0, 100)]
        public int InflictChance = 100;
        public StatusEffectDataCard StatusEffect;
        public bool OverrideDuration;
        public int Duration;
    }
}
