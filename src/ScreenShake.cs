using System.Collections;
using UnityEngine;

/// <summary>
/// Shakes the battle camera: jitters this object's local position around where it sat when the
/// shake began, fading out over the last quarter, then puts it back. The last ScreenShake to wake
/// is Instance.
/// </summary>
public class ScreenShake : MonoBehaviour
{
    public static ScreenShake Instance { get; private set; }

    private Coroutine shakeRoutine;
    private Vector3 restPosition;

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// A new shake replaces one still running; the rest position is kept from the first.
    /// </summary>
    public void ShakeScreen(float strength, float duration)
    {
        if (!isActiveAndEnabled)
        {
            return;
        }

        if (shakeRoutine != null)
        {
            StopCoroutine(shakeRoutine);
        }
        else
        {
            restPosition = transform.localPosition;
        }

        shakeRoutine = StartCoroutine(Shake(strength, duration));
    }

    private IEnumerator Shake(float strength, float duration)
    {
        float time = 0f;
        while (time < duration)
        {
            float progress = time / duration;
            float fade = 1f - Mathf.Clamp(4f * progress - 3f, 0f, 1f);
            Vector3 offset = new Vector3(Random.value * 2f - 1f, Random.value * 2f - 1f, 0f) * (strength * fade);
            transform.localPosition = restPosition + offset;
            time += Time.deltaTime;
            yield return null;
        }

        transform.localPosition = restPosition;
        shakeRoutine = null;
    }
}
