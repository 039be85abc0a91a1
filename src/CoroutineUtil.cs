using System.Collections;
using UnityEngine;

public static class CoroutineUtil {
    /// <summary>
    /// Runs the routine on a new coroutine host
    /// </summary>
    public static CoroutineHost Host(IEnumerator routine, bool dontDestroyOnLoad=false) {
        // Each call creates a new GameObject. It removes itself when the routine ends or when Stop
        // is called.
        var go = new GameObject("CoroutineHost");

        var host = go.AddComponent<CoroutineHost>();
        host.Initialize(routine, dontDestroyOnLoad);

        return host;
    }
}
