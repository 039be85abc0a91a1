using System;
using System.Collections.Generic;

namespace UntamedTactics.Overworld.Domain.GameDesign.Quests
{
    /// <summary>
    /// A quest: the encounter that fulfils it and where it is played (a region or a camp building,
    /// by name; "" when none).
    /// </summary>
    [Serializable]
    public class Quest : DataObject
    {
        public string EncounterName { get; set; }
        public string RegionName { get; set; } = "";
        public string BuildingName { get; set; } = "";

        /// <summary>
        /// Names of the hero cards the quest requires in the party.
        /// </summary>
        public List<string> RequiredCharacters { get; set; } = new List<string>();

        public bool FinishesRegion { get; set; }
        public bool FinishesRun { get; set; }
        public bool IsLastBoss { get; set; }

        /// <summary>
        /// Campaign choice recorded when the quest is done, or null/"".
        /// </summary>
        public string ChoiceUnlock { get; set; }

        public bool IsComplete { get; set; }
    }
}
