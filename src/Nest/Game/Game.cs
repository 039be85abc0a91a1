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

        private readonly CancellationTokenSource stopping = new CancellationTokenSource();

        /// <summary>
        /// Set by Stop: the game thread ends at its next wait.
        /// </summary>
        public bool IsStopping => stopping.IsCancellationRequested;

        /// <summary>
        /// Asks the game thread to end (the scene that showed the game is gone). The thread checks
        /// it wherever it waits, so it ends within a short while.
        /// </summary>
        public void Stop()
        {
            stopping.Cancel();
        }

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
                catch (OperationCanceledException)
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
            Flow.Run(stopping.Token);
        }
    }
}
