using System;

namespace UntamedTactics.Overworld.Domain.GameDesign
{
    /// <summary>
    /// A price: an amount of one currency. A value type, so an unrolled price on a card reads as
    /// an amount of 0 rather than null.
    /// </summary>
    [Serializable]
    public struct Cost
    {
        public int Amount;
        public Currency CostCurrency;

        /// <summary>
        /// The amount as text, e.g. "7".
        /// </summary>
        public override string ToString()
        {
            return Amount.ToString();
        }
    }
}
