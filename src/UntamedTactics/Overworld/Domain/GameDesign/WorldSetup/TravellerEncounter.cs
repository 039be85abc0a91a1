using System;

namespace UntamedTactics.Overworld.Domain.GameDesign.WorldSetup
{
    /// <summary>
    /// A traveller met on the road: a vendor or a dialogue (see Traveller, kept on its card).
    /// </summary>
    [Serializable]
    public class TravellerEncounter : Encounter
    {
        public TravellerEncounter()
        {
            Type = EncounterType.Traveler;
        }
    }
}
