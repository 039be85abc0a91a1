/*
 * Switches a tile sprite between two looks, together with an optional particle object and an
 * optional activation object.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class TileVisual : MonoBehaviour
{
    public SpriteRenderer SpriteRenderer;
    public Sprite ActiveSprite;
    public Sprite InactiveSprite;

    public GameObject ActiveParticle;
    public GameObject ActivationObject;

    /// <summary>
    /// Used once the tile is spent: it shows InactiveSprite, stops the idle particle and turns on
    /// the activation object.
    /// </summary>
    public void Activate()
    {
        SpriteRenderer.sprite = InactiveSprite;

        if (ActiveParticle != null)
        {
            ActiveParticle.SetActive(false);
        }

        if (ActivationObject != null)
        {
            ActivationObject.SetActive(true);
        }
    }

    /// <summary>
    /// Undoes Activate, so the active sprite and particle show again and the activation object
    /// hides.
    /// </summary>
    public void ResetShrine()
    {
        SpriteRenderer.sprite = ActiveSprite;

        if (ActiveParticle != null)
        {
            ActiveParticle.SetActive(true);
        }

        if (ActivationObject != null)
        {
            ActivationObject.SetActive(false);
        }
    }
}
