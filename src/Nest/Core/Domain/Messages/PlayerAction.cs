using System;

namespace Nest.Core.Domain.Messages
{
    /// <summary>
    /// An action request sent to a player; Id identifies the request that an answer belongs to.
    /// </summary>
    [Serializable]
    public class PlayerAction : PlayerActionData
    {
        public int Id { get; set; }

        /// <summary>
        /// The action's type, the same as ActionType.
        /// </summary>
        public string Type
        {
            get => ActionType;
            set => ActionType = value;
        }
    }
}
