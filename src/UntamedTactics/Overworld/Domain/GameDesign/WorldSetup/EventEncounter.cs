using System;

namespace UntamedTactics.Overworld.Domain.GameDesign.WorldSetup
{
    /// <summary>
    /// A dialogue event (the dialogue stays on its card).
    /// </summary>
    [Serializable]
    public class EventEncounter : Encounter
    {
        public EventEncounter()
        {
            Type = EncounterType.Event;
        }
    }
}
