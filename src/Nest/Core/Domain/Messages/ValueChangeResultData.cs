using System;

namespace Nest.Core.Domain.Messages
{
    /// <summary>
    /// A new value for one attribute of an object or a player (ComponentId).
    /// </summary>
    [Serializable]
    public class ValueChangeResultData
    {
        public int ComponentId { get; set; }

        public string ValueName { get; set; }

        public object Value { get; set; }
    }
}
