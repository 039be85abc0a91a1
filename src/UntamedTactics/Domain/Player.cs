using Nest.Core.Domain;

namespace UntamedTactics.Domain
{
    /// <summary>
    /// One side of a battle: the human player ("Player") or the AI ("Notai").
    /// </summary>
    public class Player : Nest.Core.Domain.Player
    {
        public Player(Context context, string name) : base(context, name)
        {
        }
    }
}
