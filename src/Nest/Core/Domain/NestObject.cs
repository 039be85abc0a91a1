using Nest.Core.Domain.Data;
using Nest.Core.Util;

namespace Nest.Core.Domain
{
    /// <summary>
    /// A game object on the engine side: an id, a kind (Name) and attributes, among them the id of
    /// the player that owns it.
    /// </summary>
    public class NestObject : AttributeContainer
    {
        /// <summary>
        /// The attributes every Nest object can have.
        /// </summary>
        public enum ObjectAttributes
        {
            OwnerId
        }

        public NestObject()
        {
            Id = RNG.NextId;
        }

        public NestObject(string name) : this()
        {
            Name = name;
        }

        public int Id { get; set; }

        public string Name { get; set; }

        public int OwnerId
        {
            get => ValueOf<int>(ObjectAttributes.OwnerId.ToString());
            set => UpdateValue(ObjectAttributes.OwnerId.ToString(), value);
        }
    }
}
