using System.Collections.Generic;
using Nest.Core.Domain;
using Nest.Core.Logging;
using Nest.Core.Util;

namespace UntamedTactics.DevTools
{
    /// <summary>
    /// Writes every result of a game to the engine log (Nest.Core.Logging.Logger), one line a
    /// result, unless it is silent. It plays for no actor.
    /// </summary>
    public class ResultsLogger : IResultReceiver
    {
        public ResultsLogger(bool silent)
        {
            Silent = silent;
            Id = RNG.NextId;
        }

        /// <summary>
        /// A silent logger receives the results and writes nothing.
        /// </summary>
        public bool Silent { get; }

        public int Id { get; }

        public int ActorId => -1;

        public void ReceiveResults(List<Result> results)
        {
            if (Silent || results == null)
            {
                return;
            }

            results.ForEach(r => Logger.Log("[Result] " + r));
        }
    }
}
