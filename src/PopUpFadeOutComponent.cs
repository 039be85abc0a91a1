/*
 * Hides a popup after a delay: StartAutoHide waits popupTimeVisual seconds, two by default, then
 * triggers the FadeOut animation.
 */
using System.Collections;
using UnityEngine;

public class PopUpFadeOutComponent : MonoBehaviour
{
    [SerializeField] private Animator m_animator;

    [Space]
    public float popupTimeVisual = 2.0f;

    public void StartAutoHide()
    {
        StartCoroutine(AutoHidePopup());
    }

    private IEnumerator AutoHidePopup()
    {
        yield return new WaitForSeconds(popupTimeVisual);
        m_animator.SetTrigger("FadeOut");
    }
}
