/*
 * One player's id and name, with further values held as attributes.
 */
using System;
using Nest.Core.Domain.Data;

namespace Nest.Core.Domain.Messages
{
    [Serializable]
    public class PlayerData : AttributeContainer
    {
        public int PlayerId { get; set; }

        public string Name { get; set; }
    }
}
