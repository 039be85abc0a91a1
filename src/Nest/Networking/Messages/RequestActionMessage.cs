using System.Collections.Generic;
using Nest.Core.Domain.Messages;

namespace Nest.Networking.Messages
{
    /// <summary>
    /// A request, sent over the network, for one of the available actions.
    /// </summary>
    public class RequestActionMessage : NetworkMessage
    {
        public int Id { get; set; }

        public List<PlayerAction> AvailableActions { get; set; } = new List<PlayerAction>();
    }
}
