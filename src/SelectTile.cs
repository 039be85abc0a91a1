/*
 * Both action hooks are empty, so enabling or disabling this action does nothing.
 */
using Nest.Core.Domain.Messages;
using Nest.Components.Grid;

public class SelectTile : ActionVisualizer
{

    protected override void OnEnableAction(System.Action<object[]> callback)
    {
    }

    public override void OnDisableAction()
    {
    }
}
