using System;
using System.Threading;
using Nest.Core.Domain;
using Nest.Core.Logging;
using UntamedTactics;

namespace Nest.Game
{
    /// <summary>
    /// Runs one battle on its own thread: the flow sets the battle up, asks the context's actors
    /// for their actions and sends the results to the context's receivers, until the fight ends.
    /// </summary>
    public class Game
    {
        public Game(Context context, MainGameFlow flow)
        {
            Context = context;
            Flow = flow;
        }

        public Context Context { get; }

        public MainGameFlow Flow { get; }

        /// <summary>
        /// Starts the game thread and returns it. An exception that ends the game is logged, and
        /// the thread stops.
        /// </summary>
        public Thread Start()
        {
            var thread = new Thread(() =>
            {
                try
                {
                    Run();
                }
                catch (ThreadInterruptedException)
                {
                }
                catch (Exception e)
                {
                    Logger.Log("[Game] The game stopped: " + e, 3);
                }
            })
            {
                IsBackground = true,
                Name = "Nest.Game"
            };
            thread.Start();
            return thread;
        }

        /// <summary>
        /// The battle itself, from setup to the end of the fight.
        /// </summary>
        protected virtual void Run()
        {
            throw new NotImplementedException();
        }
    }
}
