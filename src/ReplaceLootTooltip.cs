/*
 * Shows a delayed tooltip that follows the mouse and describes what assigning or replacing a rune
 * in a slot would do. Update moves the tooltip to the pointer every frame. When the tooltip runs
 * past a canvas edge, Update flips its anchor and pivot between the top-left and top-right
 * corners. SetupReplaceRuneTooltip restarts a timer coroutine that, after hoverTime, fills
 * Description and shows TooltipVisual. ResetTooltip cancels that timer and hides the tooltip.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UntamedTactics.Overworld.Domain.GameDesign.Loot;


public class ReplaceLootTooltip : MonoBehaviour
{
    public RuneLootingUI runeLootingUI;
    public Canvas parentCanvas;
    private RectTransform canvasRectTransform;
    private RectTransform rectTransform;
    /// <summary>
    /// Delay in seconds between a hover starting and the tooltip appearing.
    /// </summary>
    private float hoverTime = 0.3f;
    /// <summary>
    /// True while anchor and pivot sit at the top-right corner, so FlipAnchorX can skip rewriting
    /// them every frame.
    /// </summary>
    private bool isFlipped;

    /// <summary>
    /// Pending hover timer, kept so ResetTooltip can stop it before an older rune's text is shown.
    /// </summary>
    private Coroutine hoverRoutine;
    
    [Header("Tooltip Visual")]
    public GameObject TooltipVisual;
    public TextMeshProUGUI Description;
    
    public void Start()
    {
        RectTransformUtility.ScreenPointToLocalPointInRectangle(parentCanvas.transform as RectTransform,Mouse.current.position.ReadValue(), parentCanvas.worldCamera, out Vector2 localPoint);
        canvasRectTransform = parentCanvas.GetComponent<RectTransform>();
        rectTransform = GetComponent<RectTransform>();
        ResetTooltip();
    }

    public void Update()
    {
        RectTransformUtility.ScreenPointToLocalPointInRectangle(parentCanvas.transform as RectTransform, Mouse.current.position.ReadValue(), parentCanvas.worldCamera, out Vector2 localPoint);
        transform.position = parentCanvas.transform.TransformPoint(localPoint);
        
        
        // The edge tests use the anchored position, which is measured from the current anchor.
        // Example with a 300-wide tooltip on a 1920-wide canvas: an x of 1700 gives a right edge
        // of 2000, past 1920, so the tooltip flips right; an x below -300 flips it back.
        var anchoredPosition = rectTransform.anchoredPosition;
        float x = anchoredPosition.x + rectTransform.rect.width;

        if (x > canvasRectTransform.rect.width)
        {
            FlipAnchorX(true);
        }

        if (anchoredPosition.x < -rectTransform.rect.width)
        {
            FlipAnchorX(false);
        }
    }

    void FlipAnchorX(bool status)
    {
        if (isFlipped == status)
        {
            return;
        }

        isFlipped = status;

        if (isFlipped)
        {
            // A pivot of (1,1) puts the pointer at the tooltip's top-right corner, so the box
            // opens down and to the left.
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

        TooltipVisual.SetActive(false);
    }

    public void SetupReplaceRuneTooltip(Rune runeAssigned, Rune runeNew)
    {
        ResetTooltip();
        // Coroutines can't start on an inactive GameObject, so in that case the tooltip simply
        // stays hidden.
        if (gameObject.activeInHierarchy)
        {
            hoverRoutine =StartCoroutine(ReplaceRuneHoverTimer(runeAssigned, runeNew));
        }
    }
    
    private IEnumerator ReplaceRuneHoverTimer(Rune runeAssigned, Rune runeNew)
    {
        yield return new WaitForSeconds(hoverTime);

        string effectAssigned = runeAssigned == null ? "" : runeLootingUI.GetRuneEffect(runeAssigned);
        string effectNew = runeLootingUI.GetRuneEffect(runeNew);


        // An empty slot has nothing to lose, so the red line holds an empty string and gets no
        // minus sign.
        if (runeAssigned == null)
        {
            Description.text = LocalizationHandler.Localize("Assigns") + " " + runeLootingUI.GetRuneName(runeNew) + " " + LocalizationHandler.Localize("to this slot.") +"\n" + "<color=green>+" + effectNew + "</color>" + "\n" + "<color=red>" + effectAssigned + "</color>";
        }
        else
        {
            Description.text =LocalizationHandler.Localize("Replaces") + " " + runeLootingUI.GetRuneName(runeAssigned) + " " + LocalizationHandler.Localize("with") + " " + runeLootingUI.GetRuneName(runeNew) + "." +"\n" + "<color=green>+" + effectNew + "</color>" + "\n" + "<color=red>-" + effectAssigned + "</color>";
        }

        TooltipVisual.SetActive(true);
    }
}
