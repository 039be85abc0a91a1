using System;

namespace UntamedTactics.Overworld.Domain.GameDesign.WorldSetup
{
    /// <summary>
    /// A battle: its map, how it is won, and whether it is a boss fight. Goal is a custom
    /// objective text ("" for none).
    /// </summary>
    [Serializable]
    public class BattleEncounter : Encounter
    {
        public BattleEncounter()
        {
            Type = EncounterType.Battle;
        }

        public BattleMap Map { get; set; }
        public string Goal { get; set; } = "";
        public WinCondition WinCondition { get; set; }
        public bool IsBossFight { get; set; }
    }
}
