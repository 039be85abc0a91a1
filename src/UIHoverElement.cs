/*
 * Shows ParleyPopup after the pointer has stayed over this element for hoverTime seconds, and
 * hides it when the pointer leaves.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class UIHoverElement : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
    public GameObject ParleyPopup;
    private float hoverTime = 0.25f;
    private Coroutine OpenSequence;

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Restarting cancels any pending delay, so each entry begins a fresh 0.25 second wait.
        if(OpenSequence != null)
        {
            StopCoroutine(OpenSequence);
        }
        OpenSequence = StartCoroutine(ParleyHoverSequence());
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Stopping the pending delay keeps the popup from appearing after the pointer has left.
        if (OpenSequence != null)
        {
            StopCoroutine(OpenSequence);
        }
        ParleyPopup.SetActive(false);
    }

    private IEnumerator ParleyHoverSequence()
    {
        yield return new WaitForSeconds(hoverTime);
        ParleyPopup.SetActive(true);
    }
}
