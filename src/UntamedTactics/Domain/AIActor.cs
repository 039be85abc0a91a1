using System;
using System.Collections.Generic;
using Nest.Core.Domain;
using Nest.Core.Domain.Messages;

namespace UntamedTactics.Domain
{
    /// <summary>
    /// Plays the enemy side of a battle: it answers the game's action requests by itself.
    /// </summary>
    public class AIActor : PlayerActor
    {
        /// <param name="delay">Pause, in milliseconds, before the AI answers a request (50 in
        /// GameHost).</param>
        public AIActor(Context context, Nest.Core.Domain.Player player, int delay) : base(context, player)
        {
            Delay = delay;
        }

        public int Delay { get; }

        public override void OnRequestAction(List<PlayerAction> actions)
        {
            throw new NotImplementedException();
        }

        public override void ReceiveResults(List<Result> results)
        {
            throw new NotImplementedException();
        }

        public override void OnEnableAction(PlayerAction action)
        {
            throw new NotImplementedException();
        }

        public override void OnDisableAction(PlayerAction action)
        {
            throw new NotImplementedException();
        }
    }
}
