/*
 * Shows a tooltip that follows the mouse and, after a short hover delay, displays an ability
 * before and after a gem upgrade. SetupCardUpgradeTooltip restarts a delay coroutine that fills
 * the two AbilityObjectUI views and shows the visual. ResetTooltip cancels any pending delay and
 * hides the visual. Every frame, Update moves the tooltip to the mouse and switches its anchor
 * between the left and right edge so it stays inside the canvas width.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.InputSystem;


using UntamedTactics.Overworld.Domain.GameDesign.Battle;


public class CardUpgradeTooltip : MonoBehaviour
{
    public Canvas parentCanvas;
    private RectTransform canvasRectTransform;
    private RectTransform rectTransform;
    /// <summary>
    /// True while the tooltip is anchored and pivoted on its right edge, so it opens to the left of
    /// the mouse.
    /// </summary>
    private bool isFlipped;
    private Coroutine hoverRoutine;
    /// <summary>
    /// Delay in seconds between a hover request and the tooltip appearing.
    /// </summary>
    private float hoverTime = 0.3f;

    [Header("Card Gem Upgrade Visual")]
    public GameObject CardUpgradeVisual;
    public AbilityObjectUI AbilityBefore;
    public AbilityObjectUI AbilityAfter;

    public void Start()
    {
        Vector2 mouseLocalPosition = Vector2.zero;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(parentCanvas.transform as RectTransform, Mouse.current.position.ReadValue(), parentCanvas.worldCamera, out mouseLocalPosition);

        // Update relies on these cached transforms, so they must be set before the first frame.
        canvasRectTransform = parentCanvas.GetComponent<RectTransform>();
        rectTransform = GetComponent<RectTransform>();
        ResetTooltip();
    }

    public void Update()
    {
        Vector2 mouseLocalPosition = Vector2.zero;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(parentCanvas.transform as RectTransform, Mouse.current.position.ReadValue(), parentCanvas.worldCamera, out mouseLocalPosition);

        transform.position = parentCanvas.transform.TransformPoint(mouseLocalPosition);

        Vector2 anchoredPosition = rectTransform.anchoredPosition;

        // Example: with a tooltip 300 wide and a canvas 1920 wide, an anchored x of 1700 gives
        // 2000 > 1920, so the tooltip flips to open leftwards.
        if (anchoredPosition.x + rectTransform.rect.width > canvasRectTransform.rect.width)
        {
            FlipAnchorX(true);
        }
        // Once the tooltip is right-anchored, x counts from the right edge and is negative. It
        // flips back when the mouse is more than one tooltip width away from that edge.
        if (anchoredPosition.x < -rectTransform.rect.width)
        {
            FlipAnchorX(false);
        }
    }

    void FlipAnchorX(bool status)
    {
        // Returning early when nothing changes keeps the anchors from being rewritten every frame.
        if (isFlipped == status)
        {
            return;
        }

        isFlipped = status;

        if (isFlipped)
        {
            rectTransform.anchorMin = new Vector2(1, 1);
            rectTransform.anchorMax = new Vector2(1, 1);
            rectTransform.pivot = new Vector2(1, 1);
        }
        else
        {
            rectTransform.anchorMin = new Vector2(0, 1);
            rectTransform.anchorMax = new Vector2(0, 1);
            rectTransform.pivot = new Vector2(0, 1);
        }
    }
    public void ResetTooltip()
    {
        if (hoverRoutine != null)
        {
            StopCoroutine(hoverRoutine);
        }
        
        CardUpgradeVisual.SetActive(false);
    }
    public void SetupCardUpgradeTooltip(AbilityData ability, AbilityData abilityAfter)
    {
        if (gameObject == null)
        {
            return;
        }

        // Stopping the previous timer means a quick move across several slots shows only the last
        // one hovered, after the full delay.
        if (hoverRoutine != null)
        {
            StopCoroutine(hoverRoutine);
        }
        hoverRoutine = StartCoroutine(CardUpgradeHoverTimer(ability, abilityAfter));
    }
    IEnumerator CardUpgradeHoverTimer(AbilityData ability, AbilityData abilityAfter)
    {
        yield return new WaitForSeconds(hoverTime);

        AbilityBefore.SetupAbilityObject(ability, null);
        AbilityAfter.SetupAbilityObject(abilityAfter, null);

        CardUpgradeVisual.SetActive(true);
    }
}
