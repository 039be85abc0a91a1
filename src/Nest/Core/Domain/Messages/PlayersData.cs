using System;
using System.Collections.Generic;

namespace Nest.Core.Domain.Messages
{
    /// <summary>
    /// The players of a game, and which of them the receiving client is.
    /// </summary>
    [Serializable]
    public class PlayersData
    {
        public List<PlayerData> Players { get; set; } = new List<PlayerData>();

        public int OwnPlayerId { get; set; }
    }
}
