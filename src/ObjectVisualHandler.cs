using UnityEngine;

/// <summary>
/// Sits on the root of a unit's, obstacle's or decoration's visual prefab and gives the battle
/// visualizers one place to reach its animator, health bar anchor, size, tint, visibility and draw
/// layer. Tint and layer are kept as values (the stand-in draws nothing); sprite renderers under
/// the visual are tinted too.
/// </summary>
public class ObjectVisualHandler : MonoBehaviour
{
    [Header("Parts")]
    public Animator CharacterAnimator;
    public Transform CanvasPosition;
    /// <summary>
    /// When set, the prefab keeps its own local offset and rotation under the visual root.
    /// </summary>
    public bool OverrideTransform;
    /// <summary>
    /// The part that ToggleVisual shows and hides; when empty, the children of this object.
    /// </summary>
    public GameObject Visual;

    [Header("Look")]
    public SortingGroup SortingLayer = SortingGroup.Unselectable;
    public Color MaterialColor = Color.white;
    public bool HueChanged;

    private bool hasBaseScale;
    private Vector3 baseScale;
    private SortingGroup baseSortingLayer;
    private bool baseSortingLayerStored;

    public bool IsVisible { get; private set; } = true;

    private void Awake()
    {
        StoreBaseSortingLayer();
    }

    /// <summary>
    /// Scales the visual by the factor, relative to its size when first changed; for example 1.25
    /// draws an elite a quarter larger.
    /// </summary>
    public void ChangeSize(float factor)
    {
        if (!hasBaseScale)
        {
            baseScale = transform.localScale;
            hasBaseScale = true;
        }

        transform.localScale = baseScale * factor;
    }

    /// <summary>
    /// Gives the visual its shifted (elite) colouring.
    /// </summary>
    public void ChangeHue()
    {
        HueChanged = true;
    }

    public void ToggleVisual(bool show)
    {
        IsVisible = show;

        if (Visual != null)
        {
            Visual.SetActive(show);
            return;
        }

        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(show);
        }
    }

    public void SetSortingLayer(SortingGroup sortingGroup)
    {
        StoreBaseSortingLayer();
        SortingLayer = sortingGroup;
    }

    public void SetHighlightLayer()
    {
        SetSortingLayer(SortingGroup.Highlighted);
    }

    /// <summary>
    /// Puts the visual back in the layer it started in.
    /// </summary>
    public void ResetLayer()
    {
        StoreBaseSortingLayer();
        SortingLayer = baseSortingLayer;
    }

    public void SetMaterialColor(Color color)
    {
        MaterialColor = color;
        foreach (SpriteRenderer sprite in GetComponentsInChildren<SpriteRenderer>(true))
        {
            sprite.color = color;
        }
    }

    public void ResetMaterialColor()
    {
        SetMaterialColor(Color.white);
    }

    private void StoreBaseSortingLayer()
    {
        if (baseSortingLayerStored)
        {
            return;
        }

        baseSortingLayer = SortingLayer;
        baseSortingLayerStored = true;
    }
}
