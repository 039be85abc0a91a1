/*
 * Shakes a UI element by jittering its RectTransform's anchoredPosition around the position
 * recorded in Start, then restoring that position. The ShakeScreen overloads each start a
 * ScreenShaker coroutine with a strength and a duration.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIShake : MonoBehaviour
{
    private float shakeTime;
    private float positionModifier = 5f;

    private Vector3 originalPos;
    private Vector3 originalRot;

    private RectTransform rect;

    // Start is called before the first frame update
    void Start()
    {
        rect = this.GetComponent<RectTransform>();
        originalPos = this.GetComponent<RectTransform>().anchoredPosition;
        originalRot = gameObject.transform.eulerAngles;
    }

    public void ShakeScreen()
    {
        ShakeScreen(0.4f, 0.15f);
    }

    public void ShakeScreenSoft()
    {
        ShakeScreen(0.15f, 0.15f);
    }

    public void ShakeScreen(float str, float dur)
    {
        StartCoroutine(ScreenShaker(str, dur));
    }

    IEnumerator ScreenShaker(float strength, float duration)
    {
        while (shakeTime < duration)
        {
            float time = shakeTime / duration;
            // Stays 1 for the first three quarters of the duration, then falls linearly to 0; at
            // time 0.9 it is 1 - (3.6 - 3) = 0.4.
            float interpolation = 1.0f - Mathf.Clamp(4.0f * time - 3.0f, 0.0f, 3.0f);
            float shakeValueX = (Random.value * 2.0f - 1.0f) * interpolation * strength;
            float shakeValueY = ((Random.value * 2.0f - 1.0f) * interpolation * strength);

            // Each offset is at most strength × positionModifier, so strength 0.4 moves up to 2
            // units either way.
            rect.anchoredPosition = new Vector3(originalPos.x + (shakeValueX * positionModifier), originalPos.y + (shakeValueY * positionModifier), originalPos.z);
            shakeTime += Time.deltaTime;
            yield return null;
        }
        // Resetting shakeTime lets the next shake start from zero.
        shakeTime = 0;        
        rect.anchoredPosition = originalPos;
    }
}
