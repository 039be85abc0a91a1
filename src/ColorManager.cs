/*
 * Holds the UI's palette in one scene component and reaches it through a static Instance, turning
 * a named color into a hex string for other code to use.
 */
using UnityEngine;

public class ColorManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so it stays null until this component has awoken; if a second
    /// ColorManager awakes, it replaces the first.
    /// </summary>
    public static ColorManager Instance { get; private set; }

    public Color32 text,
        textDescription,
        requirement,
        linkActive,
        linkHover,
        linkDisabled,
        linkSelectedPreviously,
        gainedItem;

    public Color32 character0,
        character1,
        character2;

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// ColorUtility.ToHtmlStringRGBA gives eight hex digits with no leading '#', so opaque red
    /// becomes "FF0000FF". Any name that matches no case, including null, falls through to
    /// character0.
    /// </summary>
    public string GetHexColor(string name)
    {
        var hex = "";
        switch (name)
        {
            case "textDescription":
                hex = ColorUtility.ToHtmlStringRGBA(textDescription);
                break;
            case "text":
                hex = ColorUtility.ToHtmlStringRGBA(text);
                break;
            case "requirement":
                hex = ColorUtility.ToHtmlStringRGBA(requirement);
                break;
            case "linkActive":
                hex = ColorUtility.ToHtmlStringRGBA(linkActive);
                break;
            case "linkHover":
                hex = ColorUtility.ToHtmlStringRGBA(linkHover);
                break;
            case "linkDisabled":
                hex = ColorUtility.ToHtmlStringRGBA(linkDisabled);
                break;
            case "linkSelectedPreviously":
                hex = ColorUtility.ToHtmlStringRGBA(linkSelectedPreviously);
                break;
            case "gainedItem":
                hex = ColorUtility.ToHtmlStringRGBA(gainedItem);
                break;
            default:
                hex = ColorUtility.ToHtmlStringRGBA(character0);
                break;
        }

        return hex;
    }
}
