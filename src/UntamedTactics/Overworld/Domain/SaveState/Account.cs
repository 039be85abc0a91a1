using System;
using UntamedTactics.Overworld.Domain.GameDesign;
using Campaign = UntamedTactics.Overworld.Domain.GameDesign.Campaign.Campaign;

namespace UntamedTactics.Overworld.Domain.SaveState
{
    /// <summary>
    /// The player's account: progression, settings and the campaign.
    /// </summary>
    [Serializable]
    public class Account : DataObject
    {
        public Progression Progression { get; set; } = new Progression();

        public GameSettings GameSettings { get; set; } = new GameSettings();

        public RunState RunState { get; set; }

        public Campaign Campaign { get; set; }

        public Account()
        {
        }

        /// <summary>
        /// Records the design card of that name as unlocked (once).
        /// </summary>
        public void Unlock(string cardName)
        {
            if (string.IsNullOrEmpty(cardName))
            {
                return;
            }

            if (Progression == null)
            {
                Progression = new Progression();
            }

            if (!Progression.UnlockedContent.Contains(cardName))
            {
                Progression.UnlockedContent.Add(cardName);
            }
        }
    }
}
