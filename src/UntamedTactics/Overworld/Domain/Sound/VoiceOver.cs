using System;
using System.Collections.Generic;
using UntamedTactics.Overworld.Domain.GameDesign;

namespace UntamedTactics.Overworld.Domain.Sound
{
    /// <summary>
    /// A voice-over line set: the moment it is played for and its dialogue texts (the clips stay
    /// on the card).
    /// </summary>
    [Serializable]
    public class VoiceOver : DataObject
    {
        public VoiceOverCategory Category { get; set; }
        public List<string> DialogueText { get; set; } = new List<string>();
    }
}
