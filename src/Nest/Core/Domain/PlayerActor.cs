using System;
using System.Collections.Generic;
using Nest.Core.Domain.Messages;
using Nest.Core.Util;

namespace Nest.Core.Domain
{
    /// <summary>
    /// Plays for one player: it is asked for actions and answers them through Callback, and it
    /// receives the game's results. It adds itself to the context's actors.
    /// </summary>
    public abstract class PlayerActor : IResultReceiver
    {
        protected PlayerActor(Context context, Player player)
        {
            Context = context;
            Player = player;
            Id = RNG.NextId;
            context?.Actors.Add(this);
        }

        public Context Context { get; }

        public Player Player { get; }

        public int Id { get; }

        public int ActorId => Id;

        /// <summary>
        /// Raised with the action id and the payload when the actor answers an action request.
        /// </summary>
        public event Action<PlayerActor, int, object[]> OnActionAnswered;

        /// <summary>
        /// The game asks for one of these actions.
        /// </summary>
        public abstract void OnRequestAction(List<PlayerAction> actions);

        public abstract void ReceiveResults(List<Result> results);

        /// <summary>
        /// An action that stays available until OnDisableAction.
        /// </summary>
        public abstract void OnEnableAction(PlayerAction action);

        public abstract void OnDisableAction(PlayerAction action);

        /// <summary>
        /// Answers the action request with that id.
        /// </summary>
        protected void Callback(int actionId, object[] payload)
        {
            OnActionAnswered?.Invoke(this, actionId, payload);
        }
    }
}
