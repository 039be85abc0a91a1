using System;

namespace Nest.Core.Domain.Data
{
    /// <summary>
    /// A change to one named value: Value is added to the attribute called ValueName.
    /// </summary>
    [Serializable]
    public class ValueModifier
    {
        public string ValueName;
        public int Value;
    }
}
