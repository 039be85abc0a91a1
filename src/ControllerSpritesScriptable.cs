/*
 * Holds one sprite per gamepad control as an editor-made asset and maps control names to those
 * sprites. GetButtonSprite accepts several spellings of each control, such as camelCase control
 * names, spaced display names and slash paths. It returns null for any name it does not know, and
 * GetDefaultSprite supplies the fallback sprite separately.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Design/Controller Sprites")]
public class ControllerSpritesScriptable : ScriptableObject
{
    [Header("Sholder Buttons")] 
    public Sprite sholderLeft;

    public Sprite sholderRight;
    
    [Header("Triggers")] 
    public Sprite triggerLeft;

    public Sprite triggerRight;
    
    /// <summary>
    /// These are whole-stick and stick-press sprites; the direction-specific stick sprites are in
    /// the two groups below.
    /// </summary>
    [Header("Sticks")]
    public Sprite LeftStick;

    public Sprite RightStick;

    public Sprite LeftStickPress;

    public Sprite RightStickPress;

    [Header("D-pad directions")]
    public Sprite up;
    
    public Sprite down;
    
    public Sprite left;
    
    public Sprite right;

    [Header("Left Stick directions")]
    public Sprite l_stickUp;
    
    public Sprite l_stickDown;
    
    public Sprite l_stickLeft;
    
    public Sprite l_stickRight;

    [Header("Right Stick directions")]
    public Sprite r_stickUp;
    
    public Sprite r_stickDown;
    
    public Sprite r_stickLeft;
    
    public Sprite r_stickRight;

    [Header("Action Buttons")]
    public Sprite north;
    
    public Sprite east;
    
    public Sprite south;
    
    public Sprite west;

    [Header("Function Buttons")]
    public Sprite homeButton;
    
    public Sprite start;
    
    public Sprite share;

    public Sprite option;

    public Sprite touchpad;

    [Header("Default Button")]
    public Sprite defaultButton;

    /// <summary>
    /// Matching is exact and case-sensitive, so only the listed spellings match. "Left Trigger" and
    /// "leftTrigger" both return triggerLeft, but "left trigger" falls through to default and
    /// returns null. A null name also returns null.
    /// </summary>
    public Sprite GetButtonSprite(string buttonName)
    {
        switch (buttonName)
        {
            case "leftTriggerButton":
            case "leftTrigger":
            case "Left Trigger":
                return triggerLeft;
            case "rightTriggerButton":
            case "rightTrigger":
            case "Right Trigger":
                return triggerRight;
            case "leftShoulder":
            case "Left Shoulder":
                return sholderLeft;
            case "rightShoulder":
            case "Right Shoulder":
                return sholderRight; 
            case "leftStick":
            case "Left Stick":
                return LeftStick;
            case "leftStickPress":
            case "Left Stick Press":
                return LeftStickPress;
            // Stick directions are recognised only in slash form, such as "LeftStick/Up"; they
            // have no spaced spelling.
            case "LeftStick/Up":
                return l_stickUp;
            case "LeftStick/Down":
                return l_stickDown;
            case "LeftStick/Left":
                return l_stickLeft;
            case "LeftStick/Right":
                return l_stickRight;
            case "rightStick":
            case "Right Stick":
                return RightStick;
            case "rightStickPress":
            case "Right Stick Press":
                return RightStickPress;
            case "RightStick/Up":
                return r_stickUp;
            case "RightStick/Down":
                return r_stickDown;
            case "RightStick/Left":
                return r_stickLeft;
            case "RightStick/Right":
                return r_stickRight;
            // Bare "Up", "Down", "Left" and "Right" are read as D-pad directions, not as stick
            // directions.
            case "Up":
            case "D-Pad/Up":
                return up;
            case "Down":
            case "D-Pad/Down":
                return down;
            case "Left":
            case "D-Pad/Left":
                return left;
            case "Right":
            case "D-Pad/Right":
                return right;
            case "Button North":
            case "buttonNorth":
                return north;
            case "Button East":
            case "buttonEast":
                return east;
            case "Button South":
            case "buttonSouth":
                return south;
            case "Button West":
            case "buttonWest":
                return west;
            case "start":
            case "Start":
                return start;
            // System button names return the homeButton sprite.
            case "systemButton":
            case "SystemButton":
            case "System Button":
                return homeButton;
            case "option":
            case "Option":
                return option;
            // Select names return the share sprite, so one image covers both.
            case "share":
            case "Share":
            case "select":
            case "Select":
                return share;
            case "touchpadButton":
            case "TouchpadButton":
            case "Touchpad Button":
                return touchpad;
            // Unknown names return null, not defaultButton.
            default:
                return null;
        }
    }

    public Sprite GetDefaultSprite()
    {
        return defaultButton;
    }
}
