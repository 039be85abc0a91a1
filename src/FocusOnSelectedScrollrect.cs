/*
 * Each frame while a controller is active, eases a scroll view so the currently selected UI
 * element stays in sight. It keeps the last non-null selection from the EventSystem. For an
 * element past the third sibling inside the viewport, it computes a vertical target from the
 * sibling index; otherwise it eases back to the top.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FocusOnSelectedScrollrect : MonoBehaviour
{
    [SerializeField]
    private ScrollRect scrollRect;

    [SerializeField]
    private Transform viewport;
    
    private GameObject selectedButton;

    private RectTransform contentRect;

    private bool isActive;

    private void Start()
    {
        contentRect =  scrollRect.content.GetComponent<RectTransform>();
    }


    private void OnEnable()
    {
        isActive = true;
    }

    private void OnDisable()
    {
        isActive = false;
    }

    private void LateUpdate()
    {
        if (isActive && PersistentInputManager.IsControllerActive)
        {
            if(EventSystem.current.currentSelectedGameObject != null && selectedButton != EventSystem.current.currentSelectedGameObject)
            {
                selectedButton = EventSystem.current.currentSelectedGameObject;
            }

            if (selectedButton != null && scrollRect != null)
            {
                var siblingIndex = selectedButton.transform.GetSiblingIndex();

                if (siblingIndex > 2 && selectedButton.transform.IsChildOf(viewport))
                {
                    // Assumes all rows have equal height. For example, 10 rows in 1000 units gives
                    // a row height of 100. Sibling index 4 then gives (4 + 0.5 + 0.4) * 100 / 1000
                    // = 0.49, so the target is 0.51.
                    float rowHeight = contentRect.rect.height / contentRect.childCount;

                    float targetPosition = 1 - (Mathf.Clamp01((siblingIndex + 0.5f + siblingIndex * 0.1f) * rowHeight /
                                                     contentRect.rect.height));

                    // Lerping by deltaTime * 10 closes part of the gap each frame, so the scroll
                    // eases toward the target instead of jumping.
                    scrollRect.normalizedPosition = Vector2.Lerp(scrollRect.normalizedPosition,
                        new Vector2(scrollRect.normalizedPosition.x, (targetPosition)), Time.deltaTime * 10f);

                }
                else
                {
                    scrollRect.normalizedPosition =
                        Vector2.Lerp(scrollRect.normalizedPosition, new Vector2(0, 1), Time.deltaTime * 10f);
                }
            }
        }
    }
}
