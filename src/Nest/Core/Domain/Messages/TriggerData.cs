using System;

namespace Nest.Core.Domain.Messages
{
    /// <summary>
    /// A game event: its name and its parameters (parameter 0 is usually the subject's id).
    /// </summary>
    [Serializable]
    public class TriggerData
    {
        public TriggerData()
        {
        }

        public TriggerData(string triggerType, params object[] parameters)
        {
            TriggerType = triggerType;
            Parameters = parameters ?? new object[0];
        }

        public string TriggerType { get; set; }

        public object[] Parameters { get; set; } = new object[0];

        public override string ToString()
        {
            return TriggerType + "(" + string.Join(", ", Parameters ?? new object[0]) + ")";
        }
    }
}
