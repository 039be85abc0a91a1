/*
 * Groups a game design card with the PG session card; GeneratePGSession casts that card's
 * DataObject to Session, giving null otherwise.
 */
using Nest.Core;
using UnityEngine;
using UntamedTactics.Overworld.Domain.SaveState;

[CreateAssetMenu(menuName = "Design/Session/Session Collection")]
public class SessionCollection : ScriptableObject
{
    public GameDesignDataCard GameDesign;
    public SessionDataCard PGSession;

    public SessionDataCard GetPGCard()
    {
        return PGSession;
    }

    public Session GeneratePGSession()
    {
        return PGSession.DataObject as Session;
    }
}
