using System;

namespace Nest.Core.Domain.Data
{
    /// <summary>
    /// The value held by an attribute. Setting it to a different value raises OnValueChange with
    /// the new value.
    /// </summary>
    [Serializable]
    public class AttributeValue
    {
        private object value;

        public AttributeValue()
        {
        }

        public AttributeValue(object value)
        {
            this.value = value;
        }

        public event Action<object> OnValueChange;

        public object Value
        {
            get => value;
            set
            {
                if (Equals(this.value, value))
                {
                    return;
                }

                this.value = value;
                OnValueChange?.Invoke(value);
            }
        }

        public override string ToString()
        {
            return value == null ? "null" : value.ToString();
        }
    }
}
