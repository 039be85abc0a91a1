/*
 * Holds selection and hover flags and frame sprites for a card object. Select and Deselect switch
 * the frame between the on and off sprites, and Select plays the mouseover sound only when no card
 * is targeting.
 */
using UnityEngine;
using UnityEngine.UI;

public class AbilityObjectMove : MonoBehaviour
{
    public bool isDisabled = false;

    [Header("Ability Visuals")]
    public Sprite AbilitySpriteOn;
    public Sprite AbilitySpriteOff;
    public Image AbilityFrame;

    public AudioClip SoundMouseover;
    public AudioClip SoundActivate;
    public AudioClip SoundAppear;
    
    public TileHandler TileHandler;
    public UTVisualizer UTVisualizer;

    public GameObject visual;

    public bool IsSelected = false;
    public bool IsHovering = false;

    /// <summary>
    /// True shows AbilitySpriteOn and false shows AbilitySpriteOff on the same frame Image.
    /// </summary>
    public void SetFrame(bool status)
    {
        if (status)
        {
            AbilityFrame.sprite = AbilitySpriteOn;
        }
        else
        {
            AbilityFrame.sprite = AbilitySpriteOff;
        }
    }

    public void CancelCard()
    {
    }

    public void Select()
    {
        IsSelected = true;
        SetFrame(true);

        // Staying silent while targeting keeps hover selections during targeting from replaying
        // the mouseover sound.
        if (this.UTVisualizer.AbilityHandler.IsTargeting == false) 
            SoundController.Instance.PlayEffect(SoundMouseover, 0.1f);
    }

    public void Deselect()
    {
        IsSelected = false;
        SetFrame(false);
    }

    public void HideVisual()
    {
        visual.SetActive(false);
    }

    public void ShowVisual()
    {
        visual.SetActive(true);
    }
}
