using UnityEngine;

/// <summary>
/// Represents a visual action sequence
/// </summary>
public abstract class VisualSequence : MonoBehaviour {
    /// <summary>
    /// Called when a sequence is played
    /// </summary>
    protected abstract void OnPlay();

    public bool IsPlaying { get; private set; }
    public bool CastingAnimation = false;
    System.Action callback;

    #region Public methods

    /// <summary>
    /// Begins the visual sequence
    /// </summary>
    /// <param name="finishCallback">Called when the sequence finishes</param>
    public void Play(System.Action finishCallback = null) {
        // Calling Play again before Finish replaces the earlier callback, and the earlier one is
        // never invoked.
        callback = finishCallback;
        IsPlaying = true;
        // OnPlay must eventually call Finish. Otherwise the callback never runs, and TaskList
        // waits on it forever.
        OnPlay();
    }
    #endregion

    #region Finish

    /// <summary>
    /// Ends the sequence and invokes the finish callback
    /// </summary>
    protected void Finish() {
        // This guard means the callback fires at most once per Play, even if Finish is called
        // again.
        if (!IsPlaying)
            return;

        IsPlaying = false;

        callback?.Invoke();
    }

    #endregion
}
