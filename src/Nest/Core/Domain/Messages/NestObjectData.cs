using System;

namespace Nest.Core.Domain.Messages
{
    /// <summary>
    /// A game object as sent to the clients: its id, its kind (Name) and its attributes.
    /// </summary>
    [Serializable]
    public class NestObjectData : Nest.Core.Domain.Data.AttributeContainer
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}
