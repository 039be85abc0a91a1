/// <summary>
/// Kind of card in the battle hand: a regular ability, a single-use item (IsTool), or one of the
/// fixed Parley, Interact and Escape actions.
/// </summary>
public enum AbilityType
{
    Ability,
    Item,
    Parley,
    Interact,
    Escape
}
