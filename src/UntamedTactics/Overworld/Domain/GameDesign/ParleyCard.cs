using System;

namespace UntamedTactics.Overworld.Domain.GameDesign
{
    /// <summary>
    /// A parley card (the talk-to-an-animal card game). It holds the Personality enum that both
    /// parley cards (their weakness) and minions (their temperament) name as ParleyCard.Personality.
    /// </summary>
    [Serializable]
    public class ParleyCard : DataObject
    {
        /// <summary>
        /// An animal's temperament (the names are the ones the localisation lists under
        /// "Personality").
        /// </summary>
        public enum Personality
        {
            None,
            Fearful,
            Enthusiastic,
            Calm,
            Grumpy,
            Insecure,
        }
    }
}
