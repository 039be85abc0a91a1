/// <summary>
/// The input device kind, cast from ControllerSupport (same numbers): None is keyboard and mouse
/// only.
/// </summary>
public enum InputControllerType
{
    None = 0
}
