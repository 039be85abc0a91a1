using System;

namespace UntamedTactics.Overworld.Domain.GameDesign.WorldSetup
{
    using UntamedTactics.Overworld.Domain.GameDesign.Battle;

    /// <summary>
    /// A dialogue event about one hero, offered only when that hero is in the party.
    /// </summary>
    [Serializable]
    public class CharacterEventEncounter : EventEncounter
    {
        public CharacterEventEncounter()
        {
            Type = EncounterType.CharacterEvent;
        }

        public Hero Hero { get; set; }
    }
}
