/// <summary>
/// The draw layer a battle object's visual sits in (ObjectVisualHandler.SetSortingLayer): drawn
/// normally, or above the others while it is highlighted.
/// </summary>
public enum SortingGroup
{
    Unselectable,
    Highlighted
}
