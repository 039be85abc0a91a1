using System;
using System.Collections.Generic;
using Nest.Core.Domain.Data;

namespace Nest.Core.Domain.Messages
{
    /// <summary>
    /// What the game offers a player to do: the kind of action, the ability it uses, the ids that
    /// may be chosen as its target, and further values as attributes.
    /// </summary>
    [Serializable]
    public class PlayerActionData : AttributeContainer
    {
        public string ActionType { get; set; }

        public int AbilityId { get; set; }

        public List<int> AvailableTargetsIds { get; set; } = new List<int>();

        public bool RequiresTarget { get; set; }
    }
}
