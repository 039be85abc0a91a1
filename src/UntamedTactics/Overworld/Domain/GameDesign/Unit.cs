using System;

namespace UntamedTactics.Overworld.Domain.GameDesign
{
    /// <summary>
    /// Base of the units built by unit cards (heroes and minions).
    /// </summary>
    [Serializable]
    public class Unit : DataObject
    {
    }
}
