/*
 * Shows a status tooltip while the mouse is over a link in this TextMeshPro text. While the
 * pointer is inside, LateUpdate finds the link under the mouse each frame and, when a new link is
 * hovered, passes that link's visible text to a tooltip. Leaving the link or the component resets
 * the tooltip. The tooltip used belongs to the first assigned owner in a fixed order: character
 * screen, gem looting, leveling, rune looting, information visualizer, then character selection.
 * Resetting follows the same order.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(TextMeshProUGUI))]
public class HoverTextLinks : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    private TextMeshProUGUI text;
    private bool isHoveringObject;
    private string currentHighlightedLinkText;
    /// <summary>
    /// Index into the text's link info for the link whose tooltip is shown, or -1 when none is.
    /// </summary>
    private int m_selectedLink = -1;

    private bool hasLink = false;
    
    public CharacterScreen CharacterScreen;
    public GemLootingUI GemLootingUI;
    public LevelingUI LevelingUI;
    public RuneLootingUI RuneLootingUI;
    public InformationVisualizer InformationVisualizer;
    public CharacterSelection CharacterSelection;

    void Start()
    {
        text = GetComponent<TextMeshProUGUI>();
        
    }

    private void LateUpdate()
    {
        if (isHoveringObject)
        {
            // Reads the mouse position from the Input System directly instead of the pointer
            // event. The null camera matches a screen-space overlay canvas.
            int linkIndex = TMP_TextUtilities.FindIntersectingLink(text, UnityEngine.InputSystem.Mouse.current.position.ReadValue(), null);
        
            if (linkIndex == -1 && m_selectedLink != -1)
            {
                m_selectedLink = -1;
                hasLink = false;
                ResetTooltip();
            }

            // With no link under the mouse, the tooltip is reset every frame, not just on the
            // frame the pointer leaves a link.
            if (linkIndex == -1)
            {
                hasLink = false;
                ResetTooltip();
                return;
            }
            else if (linkIndex != -1 && m_selectedLink != -1)
            {
                if (linkIndex == m_selectedLink)
                {
                    hasLink = false;
                }
                else
                {
                    hasLink = false;
                    ResetTooltip();
                    m_selectedLink = -1;
                }
            } 
            else if (linkIndex != -1 && m_selectedLink == -1 && !hasLink)
            {
                m_selectedLink = linkIndex;
                // The tooltip is keyed by the link's displayed text, not by its link ID.
                currentHighlightedLinkText = text.textInfo.linkInfo[linkIndex].GetLinkText();
                HoverLink(currentHighlightedLinkText);
            }
        }
    }

    private void HoverLink(string linkValue)
    {
        hasLink = true;
        // Only one tooltip receives the text. Once an owner with a tooltip is found, the owners
        // after it are ignored.
        if (CharacterScreen && CharacterScreen.Tooltip)
        {
            CharacterScreen.Tooltip.SetupStatusTooltip(linkValue);    
        }else if (GemLootingUI && GemLootingUI.Tooltip)
        {
            GemLootingUI.Tooltip.SetupStatusTooltip(linkValue);
        }else if (LevelingUI && LevelingUI.Tooltip)
        {
            LevelingUI.Tooltip.SetupStatusTooltip(linkValue);
        }
        else if (RuneLootingUI && RuneLootingUI.Tooltip)
        {
            RuneLootingUI.Tooltip.SetupStatusTooltip(linkValue);
        }else if (InformationVisualizer && InformationVisualizer.Tooltip)
        {
            InformationVisualizer.Tooltip.SetupStatusTooltip(linkValue);
        }else if (CharacterSelection && CharacterSelection.Tooltip)
        {
            CharacterSelection.Tooltip.SetupStatusTooltip(linkValue);
        }
    }

    /// <summary>
    /// Clears the state so that a link hovered before the last exit is picked up again.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        isHoveringObject = true;
        hasLink = false;
        m_selectedLink = -1;
    } 
    
    public void OnPointerExit(PointerEventData eventData)
    {
        isHoveringObject = false;
        if (m_selectedLink != -1)
        {
            m_selectedLink = -1;
        }
        ResetTooltip();
        hasLink = false;
    }

    private void ResetTooltip()
    {
        if (CharacterScreen && CharacterScreen.Tooltip)
        {
            CharacterScreen.Tooltip.ResetTooltip();    
        }else if (GemLootingUI && GemLootingUI.Tooltip)
        {
            GemLootingUI.Tooltip.ResetTooltip();
        }else if (LevelingUI && LevelingUI.Tooltip)
        {
            LevelingUI.Tooltip.ResetTooltip();
        }
        else if (RuneLootingUI && RuneLootingUI.Tooltip)
        {
            RuneLootingUI.Tooltip.ResetTooltip();
        }else if (InformationVisualizer && InformationVisualizer.Tooltip)
        {
            InformationVisualizer.Tooltip.ResetTooltip();
        }else if (CharacterSelection && CharacterSelection.Tooltip)
        {
            CharacterSelection.Tooltip.ResetTooltip();
        }
    }
}
