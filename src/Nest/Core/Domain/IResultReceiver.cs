using System.Collections.Generic;

namespace Nest.Core.Domain
{
    /// <summary>
    /// Receives the results of a game.
    /// </summary>
    public interface IResultReceiver
    {
        void ReceiveResults(List<Result> results);

        /// <summary>
        /// Unique id of the result receiver.
        /// </summary>
        int Id { get; }

        /// <summary>
        /// The acting PlayerActor assigned to the receiver.
        /// </summary>
        int ActorId { get; }
    }
}
