/*
 * Switches an escape tile's indicator between an active look, which uses activeColor and shows the
 * particle effect, and an inactive look.
 */
using UnityEngine;

public class EscapeTileComponent : MonoBehaviour
{
    public SpriteRenderer escapeIndicator;
    [SerializeField] private GameObject particalEffect;

    [Header("Visual Settings")]
    [SerializeField] private Color activeColor;
    [SerializeField] private Color inActiveColor;


    /// <summary>
    /// Always shows the indicator. Passing true means the tile still needs activating, so it starts
    /// in the inactive look.
    /// </summary>
    public void SetActive(bool needsToBeActivated = false)
    {
        escapeIndicator.gameObject.SetActive(true);
        SetEscapeActive(!needsToBeActivated);       
    }

    public void SetEscapeActive(bool setActive)
    {
        particalEffect.SetActive(setActive);
        if (setActive)
        {
            escapeIndicator.color = activeColor;
        }
        else
        {
            escapeIndicator.color = inActiveColor;
        }
    }
}
