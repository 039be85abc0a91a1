using System.Collections.Generic;

namespace Nest.Core.Domain
{
    /// <summary>
    /// The shared state of one game: its players, the actors that play for them, and the receivers
    /// that get its results. Players and actors add themselves when they are built.
    /// </summary>
    public class Context
    {
        public List<Player> Players { get; } = new List<Player>();

        public List<PlayerActor> Actors { get; } = new List<PlayerActor>();

        public List<IResultReceiver> ResultReceivers { get; } = new List<IResultReceiver>();
    }
}
