using System;
using UnityEngine;

/// <summary>
/// Runs the parley card game in battle: the acting hero plays parley cards against the target
/// unit, then the parley dialogue decides the effect, which reaches the parley action through
/// UTVisualizer.ParleyHandler.
/// </summary>
public class ParleyCardController : MonoBehaviour
{
    /// <summary>
    /// Opens the card game for the hero against the target, dealing cardCount cards.
    /// </summary>
    public void SetupParley(UnitVisualizer hero, UnitVisualizer target, UTVisualizer utVisualizer, int cardCount)
    {
        throw new NotImplementedException();
    }
}
