using Nest.Core.Logging;
using UnityEngine;
using Logger = Nest.Core.Logging.Logger;

public class NestUnityLogger : MonoBehaviour
{
    public bool Active;

    public static NestUnityLogger Instance { get; private set; }
    
    private void Start()
    {
        // Only the first instance survives; a later duplicate destroys its own GameObject before
        // subscribing.
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        
        DontDestroyOnLoad(gameObject);
        // The subscription is removed in OnDestroy, so a destroyed logger stops receiving engine
        // logs.
        Logger.OnLog += OnLog;
    }

    private void OnLog(string arg1, int arg2)
    {
        // Drops the Unity logs that NestVisualizer forwards into the engine log, which would
        // otherwise be printed back to the console in an endless loop.
        if (!Active || arg1.Contains("[Unity]"))
            return;

        Debug.Log("[Nest](" + arg2 + ") " + arg1);
    }

    private void OnDestroy()
    {
        Logger.OnLog -= OnLog;
    }
}
