using System;

namespace Nest.Core.Domain.Data
{
    /// <summary>
    /// One named value of a Nest object, player, action or data bucket.
    /// </summary>
    [Serializable]
    public class Attribute
    {
        public Attribute()
        {
        }

        public Attribute(string name, object value)
        {
            Name = name;
            Value = new AttributeValue(value);
        }

        public string Name { get; set; }

        public AttributeValue Value { get; set; } = new AttributeValue();

        public override string ToString()
        {
            return Name + "=" + Value;
        }
    }
}
