using System.Linq;
using Nest.Core.Domain;

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Logs each result to the Unity console. Every instance reports the same fixed Id and ActorId.
/// </summary>
public class ConsoleResultReceiver : IResultReceiver {
    #region Implementation of IResultReceiver
    /// <summary>
    /// Receives results from a Game
    /// </summary>
    /// <param name="results">Results</param>
    public void ReceiveResults(List<Result> results) {
        results.ForEach(r => Debug.Log($"[Nest] {r}"));
    }

    /// <summary>
    /// Unique id of the result receiver
    /// </summary>
    public int Id { get { return -2; }}

    /// <summary>
    /// The acting PlayerActor assigned to the receiver
    /// </summary>
    public int ActorId { get { return -1; } }
    #endregion
}
