/*
 * Makes a camp floor tile dip 1 unit when hovered or clicked and return after 0.1 seconds; clicks
 * also spawn a particle and play a random click sound. Mouse and pointer events share OnHover,
 * which restarts the Pause coroutine. While paused, for 0.6 seconds in total, pointer-enter events
 * are ignored.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Random = UnityEngine.Random;

public class CampTile : MonoBehaviour, IPointerEnterHandler , IPointerDownHandler
{
    private Vector3 originalPos;
    private Vector3 hoverpos;
    private Vector3 particlepos;

    public AudioClip[] ClickSounds;
    private Coroutine PauseRoutine;
    private bool paused = false;

    public GameObject ClickParticle;

    /// <summary>
    /// Positions are cached in world space once, so the tile returns to wherever it stood at Start.
    /// </summary>
    private void Start()
    {
        originalPos = gameObject.transform.position; 
        hoverpos = new Vector3(originalPos.x, originalPos.y - 1f, originalPos.z);
        // The particle spawn point sits 2 units back on x and z and 9 units above the tile: a tile
        // at (10,0,4) spawns it at (8,9,2).
        particlepos = new Vector3(originalPos.x - 2f, originalPos.y + 9f, originalPos.z - 2f);
    }

    public void OnMouseDown()
    {
        // Unity's overloaded equality treats a destroyed object as null, so events reaching a
        // destroyed tile are dropped.
        if (this == null || gameObject == null)
        {
            return;
        }

        if (EventSystem.current.IsPointerOverGameObject())
        {
            return;
        }

        OnHover();
        if (ClickParticle != null)
        {
            Instantiate(ClickParticle, particlepos, Quaternion.identity);
        }

        if (ClickSounds.Length > 0)
        {
            SoundController.Instance.PlayEffect(ClickSounds[Random.Range(0, ClickSounds.Length)], 1f);
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        OnHover();
        if (ClickParticle != null)
        {
            Instantiate(ClickParticle, particlepos, Quaternion.identity);
        }

        if (ClickSounds.Length > 0)
        {
            SoundController.Instance.PlayEffect(ClickSounds[Random.Range(0, ClickSounds.Length)], 1f);
        }
    }

    public void OnMouseEnter()
    {
        if (this == null || gameObject == null)
        {
            return;
        }

        if (EventSystem.current.IsPointerOverGameObject())
        {
            return;
        }

        OnHover();
    }

    /// <summary>
    /// Only this pointer path honours paused; mouse-enter and click events bounce the tile
    /// regardless.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!paused)
        {
            OnHover();
        }
    }

    
    
    /// <summary>
    /// Stopping the running Pause before starting a new one keeps an older coroutine from resetting
    /// the position or clearing paused early.
    /// </summary>
    private void OnHover()
    {
        if (PauseRoutine != null)
        {
            StopCoroutine(PauseRoutine);
        }       

        PauseRoutine = StartCoroutine(Pause());

        gameObject.transform.position = hoverpos;

    }

    private System.Collections.IEnumerator Pause()
    {
        paused = true;
        yield return new WaitForSeconds(0.1f);
        gameObject.transform.position = originalPos;
        yield return new WaitForSeconds(0.5f);
        paused = false;
    }
}
