/// <summary>
/// Which input devices a build supports (SessionController.ControllerSupport). The scripts spell
/// the same three settings in several ways, so the other spellings are aliases: None and
/// MouseKeyboard mean keyboard and mouse only (SessionController.UsesController is false),
/// GamepadAndKeyboard is the mixed mode and GamepadOnly is controller only.
/// </summary>
public enum ControllerSupport
{
    KeyboardMouseOnly = 0,
    None = 0,
    MouseKeyboard = 0,
    KeyboardMouseController = 1,
    GamepadAndKeyboard = 1,
    ControllerOnly = 2,
    GamepadOnly = 2
}
