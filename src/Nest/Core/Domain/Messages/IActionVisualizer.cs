using System;

namespace Nest.Core.Domain.Messages
{
    /// <summary>
    /// Shows the actions a player may take and reports the player's answer through the callback.
    /// </summary>
    public interface IActionVisualizer
    {
        void VisualizeAction(PlayerActionData action, Action<object[]> callback, bool persistent = false);

        void DisableTemporaryActions();

        void DisablePersistentAction(string actionType);
    }
}
