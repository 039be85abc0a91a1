/*
 * Gives a camp object reactions to clicks and hovers. A click plays a sound, a speech-bubble bark,
 * the Interact trigger and a particle effect. A hover sets the Hover trigger only while the idle
 * clip is playing. The OnMouse handlers ignore input while the pointer is over UI, but the
 * pointer-event handlers always go through.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class CampInteractable : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler
{
    public AudioClip InteractSound;
    public Animator Animator;
    Coroutine BarkRoutine;
    /// <summary>
    /// Number of seconds the speech bubble stays visible.
    /// </summary>
    float barkTimer = 2f;
    private string lastBark;
    public List<string> Barks;
    public GameObject SpeechBubble;
    public TMPro.TextMeshProUGUI SpeechText;
    public ParticleSystem InteractionParticle;

    public void Interact()
    {
        if (InteractSound != null)
            SoundController.Instance?.PlayEffect(InteractSound, 1f);
        PlayBark();

        if (Animator != null)  
        {
            // Both triggers are cleared first so a pending trigger cannot fire after the new one.
            Animator.ResetTrigger("Interact");
            Animator.ResetTrigger("Hover");
            Animator.SetTrigger("Interact");
        }            

        if (InteractionParticle != null)
            InteractionParticle.Play(true);
    }

    public void Hover()
    {
        if (Animator != null)
        {
            Animator.ResetTrigger("Interact");
            Animator.ResetTrigger("Hover");
            Animator.SetTrigger("Hover");
        }
    }

    public void PlayBark()
    {
        if (Barks.Count < 1)
            return;

        // A running bark is stopped first, so its delayed hide cannot close the new bubble early.
        if (BarkRoutine != null) 
        {
            StopCoroutine(BarkRoutine);
        }
        BarkRoutine = StartCoroutine(Bark());
    }

    private IEnumerator Bark()
    {
        SpeechText.text = GetBark();
        SpeechBubble.SetActive(true);
        yield return new WaitForSeconds(barkTimer);
        SpeechBubble.SetActive(false);
    }

    /// <summary>
    /// The random roll repeats until it differs from the previous bark, so with two barks it
    /// alternates between them.
    /// </summary>
    private string GetBark()
    {
        if (Barks.Count == 0)
            return "";
        if (Barks.Count == 1)
            return Barks[0];
        
        var bark = Barks[UnityEngine.Random.Range(0, Barks.Count)];
        while (bark == lastBark)
        {
            bark = Barks[UnityEngine.Random.Range(0, Barks.Count)];
        }
        lastBark = bark;
        return lastBark;
    }

    public void OnMouseEnter()
    {
        if (UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
        {
            return;
        }
        OnHover();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        OnHover();
    }

    public void OnMouseDown()
    {
        if (UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
        {
            return;
        }
        OnClick();
    }
    
    public void OnPointerDown(PointerEventData eventData)
    {
        OnClick();
    }
    
    private void OnClick()
    {
        Interact();
    }
    
    private void OnHover()
    {
        //avoid idle interupt
        if (Animator != null && Animator.GetCurrentAnimatorClipInfo(0)[0].clip.name != "CampIdle")
        {
            return;
        }
        
        Hover();
    }
}
