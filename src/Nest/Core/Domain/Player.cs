using Nest.Core.Util;

namespace Nest.Core.Domain
{
    /// <summary>
    /// One side of a game. It adds itself to the context's players.
    /// </summary>
    public class Player
    {
        public Player(Context context, string name)
        {
            Context = context;
            Name = name;
            Id = RNG.NextId;
            context?.Players.Add(this);
        }

        public int Id { get; }

        public string Name { get; }

        public Context Context { get; }

        public override string ToString()
        {
            return Name + " #" + Id;
        }
    }
}
