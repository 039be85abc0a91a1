/*
 * Turns a minion asset into a new runtime Minion on each Instance read. It copies identity, level,
 * loot, the movement flag, and both the normal and advanced kit. Rune lists are converted through
 * each card's DataObject, and reaction abilities left unset stay null. Stats, resistances and the
 * boss flag are written as values under UnitAttr names.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UntamedTactics.Domain.Unit;
using UntamedTactics.Overworld.Domain.GameDesign;
using UntamedTactics.Overworld.Domain.GameDesign.Battle;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;

[CreateAssetMenu(menuName = "Design/Minion")]
public class MinionDataCard : UnitDataCard
{
    public LootDrop Loot;
    public ResistanceLevel PhysicalResist;
    public ResistanceLevel ElementalResist;
    public ResistanceLevel MentalResist;
    /// <summary>
    /// Personality is not copied into the Minion by Instance.
    /// </summary>
    public UntamedTactics.Overworld.Domain.GameDesign.ParleyCard.Personality Personality;
    public bool IsMovable = true;
    public bool IsBoss;

    [Header("Kit")]
    public List<RuneDataCard> Runes = new List<RuneDataCard>();
    public AbilityDataCard ReactAbility;
    public List<AbilityDataCard> Abilities;

    [Header("Advanced Kit")]
    public List<RuneDataCard> RunesAdvanced = new List<RuneDataCard>();
    public AbilityDataCard ReactAbilityAdvanced;
    public List<AbilityDataCard> AbilitiesAdvanced;

    protected override DataObject Instance
    {
        get
        {
            Minion minion = new Minion();
            minion.Class = Class;
            minion.Level = Level;
            minion.Name = Name;
            minion.DisplayName = DisplayName;
            minion.Runes = Runes.Select(r => r.DataObject as Rune).ToList();
            minion.RunesAdvanced = RunesAdvanced.Select(r => r.DataObject as Rune).ToList();
            minion.ReactAbility = ReactAbility?.DataObject as AbilityData;
            minion.ReactAbilityAdvanced = ReactAbilityAdvanced?.DataObject as AbilityData;
            minion.AttributeGainsOnLevelup = AttributeGainsOnLevelup;
            minion.IsMoveable = IsMovable;
            minion.Loot = Loot;

            // Null slots are dropped first. When nothing remains, Abilities is not assigned and
            // keeps whatever the Minion starts with; the advanced list and status effects follow
            // the same rule.
            var abilities = Abilities.Where(a => a != null).ToList();
            if(abilities.Any())
                minion.Abilities = abilities.Select(a => a.DataObject as AbilityData).ToList();

            var abilitiesAdv = AbilitiesAdvanced.Where(a => a != null).ToList();
            if(abilitiesAdv.Any())
                minion.AbilitiesAdvanced = abilitiesAdv.Select(a => a.DataObject as AbilityData).ToList();

            var statusEffects = StatusEffects.Where(a => a != null).ToList();
            if (statusEffects.Any())
                minion.StatusEffects = statusEffects.Select(a => a.DataObject).ToList();

            minion.UpdateValue(UnitAttr.Dodge.ToString(), Dodge.Value);
            minion.UpdateValue(UnitAttr.CriticalDamageBonus.ToString(), CriticalBaseDamage.Value);
            minion.UpdateValue(UnitAttr.CriticalChance.ToString(), CriticalBaseChance.Value);
            minion.UpdateValue(UnitAttr.Speed.ToString(), Speed.Value);
            minion.UpdateValue(UnitAttr.Move.ToString(), Move.Value);
            // MaxHealth and Health share Health.Value, so the minion starts at full health, and
            // both rechargeable-point attributes start at Reactions.Value.
            minion.UpdateValue(UnitAttr.MaxHealth.ToString(), Health.Value);
            minion.UpdateValue(UnitAttr.Health.ToString(), Health.Value);
            // Unlike the hero build, minions also get an Initiative value.
            minion.UpdateValue(UnitAttr.Initiative.ToString(), Initiative.Value);
            minion.UpdateValue(UnitAttr.Attack.ToString(), Attack.Value);
            minion.UpdateValue(UnitAttr.Defense.ToString(), Defense.Value);
            minion.UpdateValue(UnitAttr.RechargablePoints.ToString(), Reactions.Value);
            minion.UpdateValue(UnitAttr.NextTurnRechargablePoints.ToString(), Reactions.Value);
            minion.UpdateValue(UnitAttr.BaseBattleLevel.ToString(), BaseLevel.Value);
            minion.UpdateValue(UnitAttr.PhysicalResistance.ToString(), PhysicalResist);
            // ElementalResist is written under the MagicalResistance key; resistances go in as
            // ResistanceLevel values rather than numbers.
            minion.UpdateValue(UnitAttr.MagicalResistance.ToString(), ElementalResist);
            minion.UpdateValue(UnitAttr.MentalResistance.ToString(), MentalResist);
            minion.UpdateValue(UnitAttr.IsBoss.ToString(), IsBoss);
            // Action points are a fixed 10, whatever the card's fields hold.
            minion.UpdateValue(UnitAttr.ActionPoints.ToString(), 10);
            
            return minion;
        }
    }
}
