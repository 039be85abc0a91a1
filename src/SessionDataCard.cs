/*
 * Abstract base with start location, memory and tutorial flags, reward and cinematic for session
 * cards.
 */
using UnityEngine;
using UntamedTactics.Overworld.Domain.GameDesign;


public abstract class SessionDataCard : DataCard
{
    public PartyLocation StartingLocation;
    public bool IsMemory;
    public bool IsTutorial;
    public int BaseMementoReward;
    public GameObject Cinematic;
}
