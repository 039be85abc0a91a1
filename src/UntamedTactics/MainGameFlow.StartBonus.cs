using UntamedTactics.Domain;

namespace UntamedTactics
{
    /// <summary>
    /// The battle-start bonus from the world map's alignment meter: a party whose Order (stealth)
    /// leads and has reached half the meter strikes harder in the battle (DamageUp); one whose
    /// Chaos (threat) leads and has reached half strikes softer (DamageDown).
    /// </summary>
    public partial class MainGameFlow
    {
        /// <summary>
        /// The level from which the leading side of the meter gives its bonus.
        /// </summary>
        public const int StartBonusLevel = 50;

        public BattleStartBonus StartBonus { get; private set; }

        public static BattleStartBonus BonusFor(int order, int chaos)
        {
            if (order >= StartBonusLevel && order > chaos)
            {
                return BattleStartBonus.DamageUp;
            }

            if (chaos >= StartBonusLevel && chaos > order)
            {
                return BattleStartBonus.DamageDown;
            }

            return BattleStartBonus.None;
        }

        /// <summary>
        /// A hero's damage with the bonus: a quarter more (at least 1 more) with DamageUp, a
        /// quarter less with DamageDown.
        /// </summary>
        public int WithStartBonus(int damage)
        {
            switch (StartBonus)
            {
                case BattleStartBonus.DamageUp:
                    return damage + System.Math.Max(1, damage / 4);
                case BattleStartBonus.DamageDown:
                    return damage - damage / 4;
                default:
                    return damage;
            }
        }
    }
}
