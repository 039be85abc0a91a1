/*
 * Plays this GameObject's AudioSource, skipping the call when it is missing, inactive or disabled.
 */
using UnityEngine;

public class PlaySound : MonoBehaviour
{
    public void PlaySoundEffect()
    {
        AudioSource s = this.GetComponent<AudioSource>();
        if (s != null && s.isActiveAndEnabled)
        {
            s.Play();
        }
    }
}
