/*
 * Start runs as a coroutine, destroying its GameObject Timer seconds after it begins.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DestroySelfTimer : MonoBehaviour
{
    public float Timer;

    public IEnumerator Start()
    {
        yield return new WaitForSeconds(Timer);
        Destroy(this.gameObject);
    }
}
