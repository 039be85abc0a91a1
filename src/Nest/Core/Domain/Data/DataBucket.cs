using System;

namespace Nest.Core.Domain.Data
{
    /// <summary>
    /// A named set of game values. The game's runtime objects (DataObject) derive from it.
    /// </summary>
    [Serializable]
    public abstract class DataBucket
    {
        public string Name { get; set; }
    }
}
