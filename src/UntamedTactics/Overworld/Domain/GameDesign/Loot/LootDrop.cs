using System;

namespace UntamedTactics.Overworld.Domain.GameDesign.Loot
{
    /// <summary>
    /// What a minion drops when it dies (set on the minion card and copied onto the Minion).
    /// </summary>
    [Serializable]
    public class LootDrop : DataObject
    {
    }
}
