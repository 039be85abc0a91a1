using System;
using System.Collections.Generic;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;

namespace UntamedTactics.Overworld.Domain.GameDesign.Battle
{
    /// <summary>
    /// An enemy (or allied) unit as designed: its kit and advanced kit, loot and starting status
    /// effects; stats are attributes keyed by UnitAttr names.
    /// </summary>
    [Serializable]
    public class Minion : Unit
    {
        public string Class { get; set; }
        public int Level { get; set; }
        public bool IsMoveable { get; set; } = true;
        public LootDrop Loot { get; set; }
        public List<Rune> Runes { get; set; } = new List<Rune>();
        public List<Rune> RunesAdvanced { get; set; } = new List<Rune>();
        public List<AbilityData> Abilities { get; set; } = new List<AbilityData>();
        public List<AbilityData> AbilitiesAdvanced { get; set; } = new List<AbilityData>();
        public AbilityData ReactAbility { get; set; }
        public AbilityData ReactAbilityAdvanced { get; set; }
        public List<DataObject> StatusEffects { get; set; } = new List<DataObject>();
        public LevelUp AttributeGainsOnLevelup { get; set; }
    }
}
