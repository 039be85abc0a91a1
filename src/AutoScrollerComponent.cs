/*
 * Scrolls a ScrollRect's content upward each time the object is enabled. After a delay, a
 * coroutine ramps the speed from zero up to scrollSpeed while Update moves the content every
 * frame. Disabling stops the ramp and zeroes the speed, so each enable starts again from the top.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class AutoScrollerComponent : MonoBehaviour
{
    [SerializeField]
    private ScrollRect scrollRect;

    [Header("Settings")]
    public bool AutoScrolling = true;
    public float waitBeforeAutoScroll = 1f;
    public float scrollSpeed = 125f;
    Vector2 scrollDirection = Vector2.up;
    private float currentScrollSpeed;
    bool isActive;

    System.Collections.IEnumerator currentRoutine;

    private void OnEnable()
    {
        // 1 is the top of the vertical range.
        scrollRect.verticalNormalizedPosition = 1;

        currentRoutine = WaitBeforeAutoScroll();
        StartCoroutine(currentRoutine);
    }

    private void OnDisable()
    {
        isActive = false;
        currentScrollSpeed = 0;

        if (currentRoutine != null)
            StopCoroutine(currentRoutine);
    }

    IEnumerator WaitBeforeAutoScroll()//wait before we start auto scrolling
    {
        yield return new WaitForSeconds(waitBeforeAutoScroll);

        isActive = true;

        // Speed rises by one unit per wait of about 0.01 s. The default 125 is reached after 125
        // steps, at least 1.25 s and longer at low frame rates.
        while(currentScrollSpeed < scrollSpeed)
        {
            currentScrollSpeed++;

            yield return new WaitForSeconds(.01f);
        }

        currentRoutine = null;
    }

    private void Update()//handles the actuall scrolling
    {
        if(isActive)
        {
            // Movement is scaled by frame time, so scrollSpeed is in content units per second.
            Vector2 movement = scrollDirection * currentScrollSpeed * Time.deltaTime;

            scrollRect.content.anchoredPosition += movement;
        }
    }
}
