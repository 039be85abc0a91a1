using System;

namespace UntamedTactics.Overworld.Domain.GameDesign
{
    /// <summary>
    /// A mirror (Wall of Wisdom) node: what unlocking it costs and does.
    /// </summary>
    [Serializable]
    public class Upgrade : DataObject
    {
        /// <summary>
        /// What an upgrade changes on the account. The values are named after the account state
        /// they affect (Progression.AbilitySlotBonus, Progression.RuneSlotBonus, the reward reroll,
        /// unlocking the card named by UnlockId).
        /// </summary>
        public enum UpgradeEffect
        {
            None = 0,
            AbilitySlot = 1,
            RuneSlot = 2,
            RewardReroll = 3,
            UnlockContent = 4,
        }

        public UpgradeEffect Effect { get; set; }
        public string UnlockText { get; set; }
        public string FlavorText { get; set; }
        public string Type { get; set; }
        public int Cost { get; set; }
        public bool IsSpecial { get; set; }

        /// <summary>
        /// Name of the card this node unlocks, or "".
        /// </summary>
        public string UnlockId { get; set; } = "";
    }
}
