/*
 * Drives pointer input for an ability card in hand. Hovering selects or deselects the card. A
 * press, or ClickCardInteraction, enters a targeting mode, and a per-frame coroutine tracks the
 * tile under the mouse and highlights the ones listed in AvailableTargets. The next left click on
 * a tile either cancels or casts. The shared AbilityHandler flags IsTargeting and
 * CurrentCardInteraction record which card is targeting, so pressing one card first stops
 * whichever other card holds that role. The mouse cursor is refreshed from the shared flag every
 * time it changes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

// Base script for interacting with card in hand. Mainly pointer events
[RequireComponent(typeof(RectTransform))]
[RequireComponent(typeof(AbilityObject))]
public class AbilityObjectInteraction : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// Pixel distance the mouse must travel from where it was pressed before a drag counts as a
    /// cast. StartDragging overwrites it with 8% of the screen height, for example 86.4 on a
    /// 1080-pixel-high screen.
    /// </summary>
    public float CastHeightMin = 150f;
    /// <summary>
    /// Normal card visual, swapped with DragVisual while an active drag is past CastHeightMin.
    /// </summary>
    public GameObject AbilityVisual;
    public GameObject DragVisual;

    /// <summary>
    /// True for as long as the left mouse button is held; the drag loop keeps running while it
    /// stays true.
    /// </summary>
    private bool DraggingKey => Mouse.current.leftButton.isPressed;

    AbilityObject abilityObject;

    RectTransform rect;

    private bool isActiveDragging;
    /// <summary>
    /// While set, hover enter and exit leave the selection visuals alone.
    /// </summary>
    private bool IsDragging;

    /// <summary>
    /// Handle to the running TargetingHandler, so a new targeting pass can stop the previous loop
    /// before starting another.
    /// </summary>
    private Coroutine targetingRoutine;

    /// <summary>
    /// Per-card targeting flag. It is separate from the shared AbilityHandler.IsTargeting; the
    /// shared flag set while this one is clear means another card is targeting.
    /// </summary>
    private bool isTargeting;

    private void Awake()
    {
    }

    /// <summary>
    /// Lazily fetched and cached; RequireComponent guarantees the component sits on the same
    /// GameObject.
    /// </summary>
    private AbilityObject AbilityObject
    {
        get
        {
            if (abilityObject == null)
            {
                abilityObject = GetComponent<AbilityObject>();
            }
            return abilityObject;
        }
    }
    private RectTransform Rect
    {
        get
        {
            if (rect == null)
            {
                rect = GetComponent<RectTransform>();
            }
            return rect;
        }
    }

    /// <summary>
    /// If a different card is targeting, this press only cancels that card and returns, so a second
    /// press is needed to start targeting here. Otherwise StartTargeting runs, which turns
    /// targeting off again if this card was already targeting.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        // Disabled or unplayable cards ignore presses entirely.
        if (abilityObject.isDisabled || abilityObject.IsPlayable == false)
        {
            return;
        }

        if(this.AbilityObject.UTVisualizer.AbilityHandler.IsTargeting == true && isTargeting == false)
        {
            this.AbilityObject.UTVisualizer.AbilityHandler.CancelCardTargeting();

            if (this.AbilityObject.UTVisualizer.AbilityHandler.CurrentCardInteraction != null)
            {
                this.AbilityObject.UTVisualizer.AbilityHandler.CurrentCardInteraction.StopTargeting();
            }

            this.AbilityObject.UTVisualizer.AbilityHandler.IsTargeting = false;
            // ChangeMouseCursor always receives the negation of the shared flag, so here it is
            // passed true after the flag was cleared.
            this.AbilityObject.UTVisualizer.ChangeMouseCursor(!(this.AbilityObject.UTVisualizer.AbilityHandler.IsTargeting));

            return;
        }

        StartTargeting();
    }

    /// <summary>
    /// Unlike OnPointerDown, this cancels any current targeting, including this card's own, and
    /// then starts fresh in the same call. Trace: this card is targeting, so CurrentCardInteraction
    /// is this card. StopTargeting then clears isTargeting, and StartTargeting proceeds instead of
    /// toggling off.
    /// </summary>
    public void ClickCardInteraction()
    {
        if (this.AbilityObject.isDisabled || this.AbilityObject.IsPlayable == false)
        {
            return;
        }

        if (this.AbilityObject.UTVisualizer.AbilityHandler.IsTargeting == true)
        {
            this.AbilityObject.UTVisualizer.AbilityHandler.CancelCardTargeting();

            if (this.AbilityObject.UTVisualizer.AbilityHandler.CurrentCardInteraction != null)
            {
                this.AbilityObject.UTVisualizer.AbilityHandler.CurrentCardInteraction.StopTargeting();
            }

            this.AbilityObject.UTVisualizer.AbilityHandler.IsTargeting = false;
            this.AbilityObject.UTVisualizer.ChangeMouseCursor(!(this.AbilityObject.UTVisualizer.AbilityHandler.IsTargeting));
        }

        Select();
        StartTargeting();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // IsHovering is updated before the early return because TargetingHandler ignores clicks
        // while the pointer is over the card.
        this.AbilityObject.IsHovering = true;

        // During a drag or any card's targeting, hovering must not change which card looks
        // selected.
        if (IsDragging || this.AbilityObject.UTVisualizer.AbilityHandler.IsTargeting)
        {
            return;
        }

        Select();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        this.AbilityObject.IsHovering = false;

        if (IsDragging || this.AbilityObject.UTVisualizer.AbilityHandler.IsTargeting)
        {
            return;
        }

        // Deselect also asks AbilityHandler to cancel card targeting.
        Deselect();
    }

    private void Select()
    {
        // Unity's object truth test skips the call once the card's GameObject has been destroyed.
        if (this.AbilityObject.gameObject)
        {
            this.AbilityObject.Select();
        }
    }

    private void Deselect()
    {
        if (this.AbilityObject.gameObject)
        {
            this.AbilityObject.Deselect();
        }

        // Targeting is cancelled only when a UTVisualizer is assigned.
        if (this.AbilityObject.UTVisualizer)
        {
            this.AbilityObject.UTVisualizer.AbilityHandler.CancelCardTargeting();
        }
    }

    /// <summary>
    /// Works as a toggle: a call while already targeting stops targeting instead. Otherwise it
    /// shows the targeting instruction, sets the shared flag and cursor, and tints the frame
    /// yellow. It then restarts the tile-tracking coroutine and registers this card as the current
    /// interaction so other cards can stop it.
    /// </summary>
    private void StartTargeting()
    {
        if(isTargeting == true)
        {
            print("Was already Targeting");
            StopTargeting();
            return;
        }

        this.AbilityObject.UTVisualizer.MainUI.AbilityTargetingTextShowing = true;
        this.AbilityObject.UTVisualizer.MainUI.SetInstructionText(this.AbilityObject.UTVisualizer.MainUI.AbilityTargetingInstruction.LocalizedDescription);
        Select();
        this.AbilityObject.UTVisualizer.AbilityHandler.IsTargeting = true;
        this.AbilityObject.UTVisualizer.ChangeMouseCursor(!(this.AbilityObject.UTVisualizer.AbilityHandler.IsTargeting));
        this.AbilityObject.AbilityFrame.color = Color.yellow;
        isTargeting = true;

        // Only one TargetingHandler loop may run per card, so any previous one is stopped first.
        if (targetingRoutine != null)
        {
            StopCoroutine(targetingRoutine);
        }
        targetingRoutine = StartCoroutine(TargetingHandler());

        // The card becomes the selected ability and the current interaction only when it carries
        // AbilityData.
        if (abilityObject != null && this.AbilityObject.AbilityData != null)
        {
            this.AbilityObject.UTVisualizer.SelectedAbility = this.AbilityObject.AbilityData;
            this.AbilityObject.UTVisualizer.AbilityHandler.CurrentCardInteraction = this;
        }
    }

    /// <summary>
    /// Undoes StartTargeting: hides the instruction, re-enables hero selection, clears both
    /// targeting flags and the registration, and deselects the card. It does nothing when not
    /// targeting, so repeated calls have no effect.
    /// </summary>
    public void StopTargeting()
    {   
        if (isTargeting == false)
        {
            return;
        }

        this.AbilityObject.UTVisualizer.MainUI.AbilityTargetingTextShowing = false;
        this.AbilityObject.UTVisualizer.MainUI.DisableInstructionText();
        this.AbilityObject.UTVisualizer.TurnHandler.EnableHeroSelection();

        isTargeting = false;
        this.AbilityObject.UTVisualizer.AbilityHandler.IsTargeting = false;
        this.AbilityObject.UTVisualizer.ChangeMouseCursor(!(this.AbilityObject.UTVisualizer.AbilityHandler.IsTargeting));
        // Clearing the registration means later cancels from other cards no longer reach this one.
        this.AbilityObject.UTVisualizer.AbilityHandler.CurrentCardInteraction = null;
        this.AbilityObject.Deselect();
    }

    /// <summary>
    /// Runs once per frame while isTargeting is true. When the tile under the cursor changes, the
    /// old tile, if it is a valid target, drops back to highlight level 1. A new valid tile shakes,
    /// gets level 0 and shows the target effect. Anything else clears tile targeting. A left click
    /// then resolves the cast.
    /// </summary>
    private IEnumerator TargetingHandler()
    {
        TileVisualizer targetedTile = GetTargetedTile();

        if (targetedTile != null)
        {
            // The starting tile gets level 0 without an AvailableTargets check.
            targetedTile.EnableHighlight(0);
        }

        // Resets drag state so a drag flag left over from an earlier drag does not linger into
        // targeting.
        isActiveDragging = false;

        while (isTargeting == true)
        {
            var newTile = GetTargetedTile();

            if (targetedTile != newTile)
            {
                if (targetedTile != null && AbilityObject.AvailableTargets.Contains(targetedTile.Data.Id))
                {
                    targetedTile.EnableHighlight(1);
                }

                targetedTile = newTile;

                if (targetedTile != null)
                {
                    if (AbilityObject.AvailableTargets.Contains(targetedTile.Data.Id))
                    {
                        targetedTile.ShakeSmall();
                        targetedTile.EnableHighlight(0);
                        this.AbilityObject.VisualizeCardTargeting();
                        targetedTile.ShowEffectTargetAbility(true, null);
                    }
                    else if (this.AbilityObject.UTVisualizer)
                    {
                        this.AbilityObject.UTVisualizer.TileHandler.UntargetAllTiles(false);
                    }
                }
                else if (this.AbilityObject.UTVisualizer)
                {
                    this.AbilityObject.UTVisualizer.TileHandler.UntargetAllTiles(false);
                }
            }

            // A click counts only when a tile is under the cursor and the pointer is not over this
            // card, because presses on the card go to OnPointerDown instead.
            if (Mouse.current.leftButton.wasPressedThisFrame && targetedTile != null && !this.AbilityObject.IsHovering)
            {
                // A tile whose Highlight is inactive is treated as not targetable: targeting is
                // cancelled, the card is deselected and the loop ends.
                if (!targetedTile.Highlight.activeSelf)
                {
                    this.AbilityObject.UTVisualizer.AbilityHandler.CancelCardTargeting();
                    StopTargeting();
                    Deselect();
                    yield break;
                }
                else
                {
                    this.AbilityObject.UTVisualizer.AbilityHandler.CancelCardTargeting();
                    // StopTargeting clears isTargeting, so the loop exits after this frame's yield
                    // even without a yield break.
                    StopTargeting();

                    // Non-Parley abilities cast before the tile check. Parley casts only when the
                    // tile is in AvailableTargets, then waits one frame before clicking the tile.
                    // A Parley click on a non-target tile removes the escape card instead.
                    if (abilityObject.AbilityType != AbilityType.Parley)
                        Cast();

                    if (targetedTile != null && AbilityObject.AvailableTargets.Any())
                    {
                        if (AbilityObject.AvailableTargets.Contains(targetedTile.Data.Id))
                        {
                            if (abilityObject.AbilityType == AbilityType.Parley)
                            {
                                Cast();
                                yield return null;
                            }
                            
                            targetedTile.Click();
                        }
                        else if (abilityObject.AbilityType == AbilityType.Parley)
                        {
                            this.AbilityObject.UTVisualizer.AbilityHandler.RemoveEscapeCard();
                        }
                    }
                    else
                    {
                        // With no available targets at all, the click just deselects the card.
                        Deselect();
                    }
                }
            }

            yield return null;
        }
    }

    private void StartDragging()
    {
        IsDragging = true;
        this.AbilityObject.UTVisualizer.AbilityHandler.IsTargeting = IsDragging;
        this.AbilityObject.UTVisualizer.ChangeMouseCursor(!(this.AbilityObject.UTVisualizer.AbilityHandler.IsTargeting));
        CastHeightMin = Screen.height * 0.08f;
        StartCoroutine(DragHandler());

        if (abilityObject != null && this.AbilityObject.AbilityData != null)
        {
            this.AbilityObject.UTVisualizer.SelectedAbility = this.AbilityObject.AbilityData;
        }
    }
    private void StopDragging()
    {
        isActiveDragging = false;
        IsDragging = false;
        this.AbilityObject.UTVisualizer.AbilityHandler.IsTargeting = IsDragging;
        this.AbilityObject.UTVisualizer.ChangeMouseCursor(!(this.AbilityObject.UTVisualizer.AbilityHandler.IsTargeting));

        AbilityVisual.SetActive(true);
        DragVisual.SetActive(false);
    }

    private void OnStartDragging()
    {
        AbilityVisual.SetActive(false);
        DragVisual.SetActive(true);
        Select();
    }
    private void OnCancelDragging()
    {
        AbilityVisual.SetActive(true);
        DragVisual.SetActive(false);
    }

    /// <summary>
    /// Lifts the card to its grandparent so it can follow the mouse freely. It loops while the
    /// button is held and crosses the CastHeightMin threshold in either direction to swap visuals.
    /// On release it casts only if the mouse ended farther than CastHeightMin from the press point.
    /// It then restores the original parent and local position.
    /// </summary>
    private IEnumerator DragHandler()
    {
        var originalPosition = Rect.localPosition;
        var originalParent = Rect.gameObject.transform.parent;
        var targetedTile = GetTargetedTile();
        var originalPos = Mouse.current.position.ReadValue();

        if (targetedTile != null)
        {
            targetedTile.EnableHighlight(0);
        }

        Rect.SetParent(Rect.gameObject.transform.parent.parent);
        isActiveDragging = false;
        while (DraggingKey)
        {
            Rect.position = Mouse.current.position.ReadValue();

            var dist = Vector2.Distance(Mouse.current.position.ReadValue(), originalPos);

            if (dist > CastHeightMin && isActiveDragging == false)
            {
                isActiveDragging = true;
                OnStartDragging();
            }
            else if (dist < CastHeightMin && isActiveDragging == true)
            {
                isActiveDragging = false;
                OnCancelDragging();
            }

            var newTile = GetTargetedTile();

            if (targetedTile != newTile)
            {
                if (targetedTile != null)
                {
                    if (AbilityObject.AvailableTargets.Contains(targetedTile.Data.Id))
                    {
                        targetedTile.EnableHighlight(1);
                    }
                    else
                    {
                        targetedTile.DisableHighlight();
                    }
                }

                targetedTile = newTile;

                if (targetedTile != null)
                {
                    if (AbilityObject.AvailableTargets.Contains(targetedTile.Data.Id))
                    {
                        targetedTile.ShakeSmall();
                        targetedTile.EnableHighlight(0);
                        this.AbilityObject.VisualizeCardTargeting();
                        targetedTile.ShowEffectTargetAbility(true, null);
                    }
                    else
                    {
                        targetedTile.DisableHighlight();
                    }
                }
                else if (this.AbilityObject.UTVisualizer)
                {
                    this.AbilityObject.UTVisualizer.TileHandler.UntargetAllTiles(true);
                }
            }

            yield return null;
        }

        StopDragging();
        var distSub = Vector2.Distance(Mouse.current.position.ReadValue(), originalPos);

        if (distSub > CastHeightMin)
        {
            if (abilityObject.AbilityType != AbilityType.Parley)
                Cast();

            if (targetedTile != null && AbilityObject.AvailableTargets.Any())
            {
                if (AbilityObject.AvailableTargets.Contains(targetedTile.Data.Id))
                {
                    if (abilityObject.AbilityType == AbilityType.Parley)
                        Cast();

                    targetedTile.Click();
                }
            }
            else
            {
                Deselect();
            }
        }
        else
        {
            Deselect();
        }

        Rect.SetParent(originalParent);
        Rect.localPosition = originalPosition;
    }

    private TileVisualizer GetTargetedTile()
    {
        // Casts a ray from the main camera through the mouse position, collects the transforms of
        // every collider hit, and returns the TileVisualizer of the first hit that has one, in the
        // order RaycastAll returns them. It returns null when no hit has one.
        var list = Physics.RaycastAll(Camera.main.ScreenPointToRay(Mouse.current.position.ReadValue()), float.MaxValue).Select(c => c.transform);

        if (list.Any(c => c.transform.GetComponent<TileVisualizer>() != null))
        {
            var tileTransform = list.FirstOrDefault(c => c.transform.GetComponent<TileVisualizer>());

            if (tileTransform != null)
            {
                return tileTransform.GetComponent<TileVisualizer>();
            }
        }

        return null;
    }

    /// <summary>
    /// Casting is delegated to the card's ClickOnCard.
    /// </summary>
    private void Cast()
    {
        this.AbilityObject.ClickOnCard();
    }
}
