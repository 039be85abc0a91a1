/*
 * Sends HoverText to the assigned Tooltip on pointer enter and resets the tooltip on exit; with no
 * Tooltip assigned, both do nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UITextHoverBox : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
	public string HoverText;
	public Tooltip Tooltip;

	public void OnPointerEnter(PointerEventData eventData) {
		HoverLink(HoverText);
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		ResetTooltip();
	}

	void HoverLink(string linkValue)
	{
		if (Tooltip != null)
        {
            Tooltip.SetupStatusTooltip(linkValue);
			
		}
	}

	void ResetTooltip()
	{
		if (Tooltip != null)
		{
			Tooltip.ResetTooltip();
		}
	}
}
