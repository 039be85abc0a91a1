using System.Collections;
using UnityEngine;

/// <summary>
/// Generic host for running coroutines in the scene
/// </summary>
public class CoroutineHost : MonoBehaviour {
    #region Public methods

    /// <summary>
    /// Initialize the coroutine host
    /// </summary>
    /// <param name="routine">Coroutine to run on host</param>
    /// <param name="dontDestroyOnLoad">Keeps host alive across scene loads if true (default: false)</param>
    public Coroutine Initialize(IEnumerator routine, bool dontDestroyOnLoad = false) {
        // Without this, a scene load destroys the host and the routine stops with it.
        if (dontDestroyOnLoad)
            DontDestroyOnLoad(gameObject);

        return StartCoroutine(RoutineHostHandler(routine));
    }

    /// <summary>
    /// Runs the routine on the host and self destructs afterwards
    /// </summary>
    IEnumerator RoutineHostHandler(IEnumerator routine) {
        yield return routine;

        // The host destroys itself once its single routine ends, so each host runs one routine.
        Destroy(gameObject);
    }

    /// <summary>
    /// Stops the scheduled coroutine and destroys host
    /// </summary>
    public void Stop() {
        // Stopping first keeps the routine from advancing again before the deferred Destroy takes
        // effect.
        StopAllCoroutines();

        Destroy(gameObject);
    }
    #endregion
}
