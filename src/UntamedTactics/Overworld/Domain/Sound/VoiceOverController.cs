using System;
using UntamedTactics.Overworld.Domain.GameDesign;

namespace UntamedTactics.Overworld.Domain.Sound
{
    /// <summary>
    /// The runtime object of the voice-over controller card; the card itself holds the
    /// voice-over lists and does the lookups.
    /// </summary>
    [Serializable]
    public class VoiceOverController : DataObject
    {
    }
}
