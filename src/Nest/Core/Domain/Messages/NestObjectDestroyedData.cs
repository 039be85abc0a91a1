/*
 * Carries only the id of a destroyed Nest object.
 */
using System;

namespace Nest.Core.Domain.Messages
{
    [Serializable]
    public class NestObjectDestroyedData
    {
        public int NestObjectId { get; set; }
    }
}
