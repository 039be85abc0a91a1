using System;
using System.Collections.Generic;
using System.Linq;

namespace Nest.Core.Domain.Data
{
    /// <summary>
    /// A bag of named attributes. Names are matched ignoring case and underscores, so "MAX_HEALTH",
    /// "MaxHealth" and "maxhealth" are one attribute.
    /// </summary>
    [Serializable]
    public abstract class AttributeContainer
    {
        public List<Attribute> Attributes { get; set; } = new List<Attribute>();

        /// <summary>
        /// The attribute with that name, or null.
        /// </summary>
        public Attribute AttributeOf(string name)
        {
            if (Attributes == null || name == null)
            {
                return null;
            }

            var key = NormalizeName(name);
            return Attributes.FirstOrDefault(a => a != null && a.Name != null && NormalizeName(a.Name) == key);
        }

        public bool HasAttribute(string name)
        {
            return AttributeOf(name) != null;
        }

        /// <summary>
        /// Sets the attribute's value, adding the attribute when it does not exist yet.
        /// </summary>
        public void UpdateValue(string name, object value)
        {
            var attribute = AttributeOf(name);
            if (attribute == null)
            {
                if (Attributes == null)
                {
                    Attributes = new List<Attribute>();
                }

                Attributes.Add(new Attribute(name, value));
                return;
            }

            if (attribute.Value == null)
            {
                attribute.Value = new AttributeValue(value);
                return;
            }

            attribute.Value.Value = value;
        }

        /// <summary>
        /// The value as T, or default(T) when the attribute is missing or null.
        /// </summary>
        public T ValueOf<T>(string name)
        {
            var attribute = AttributeOf(name);
            if (attribute == null || attribute.Value == null)
            {
                return default;
            }

            return ConvertValue<T>(attribute.Value.Value);
        }

        /// <summary>
        /// The value as T. Throws KeyNotFoundException when the attribute is missing.
        /// </summary>
        public T GetValue<T>(string name)
        {
            var attribute = AttributeOf(name);
            if (attribute == null)
            {
                throw new KeyNotFoundException("Attribute [" + name + "] not found.");
            }

            return ConvertValue<T>(attribute.Value?.Value);
        }

        public static string NormalizeName(string name)
        {
            return name.Replace("_", "").ToLowerInvariant();
        }

        /// <summary>
        /// Converts a stored value to T: numbers between numeric types, numbers to bool (non-zero)
        /// and enums, names to enums. Anything else must already be a T.
        /// </summary>
        public static T ConvertValue<T>(object value)
        {
            if (value == null)
            {
                return default;
            }

            if (value is T typed)
            {
                return typed;
            }

            var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);

            if (target.IsEnum)
            {
                if (value is string name)
                {
                    return (T) Enum.Parse(target, name, true);
                }

                return (T) Enum.ToObject(target, Convert.ToInt64(value));
            }

            if (target == typeof(bool) && !(value is string) && value is IConvertible)
            {
                return (T) (object) (Convert.ToDouble(value) != 0);
            }

            if (target == typeof(string))
            {
                return (T) (object) value.ToString();
            }

            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
            {
                return (T) Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
            }

            return (T) value;
        }
    }
}
