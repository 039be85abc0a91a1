using System;
using System.Collections.Generic;
using System.Globalization;

namespace UntamedTactics.Overworld.Domain.GameDesign
{
    /// <summary>
    /// Base of every runtime object built from a design card: an id, a hidden name, a display name
    /// and a bag of named attributes.
    /// </summary>
    [Serializable]
    public class DataObject : Nest.Core.Domain.Data.DataBucket
    {
        public int Id { get; set; }
        public string DisplayName { get; set; }

        /// <summary>
        /// The attribute bag, keyed by attribute name.
        /// </summary>
        public Dictionary<string, object> Attributes { get; set; } = new Dictionary<string, object>();

        public DataObject()
        {
        }

        /// <summary>
        /// Sets (or adds) the attribute with this name.
        /// </summary>
        public void UpdateValue(string key, object value)
        {
            if (key == null) return;
            if (Attributes == null) Attributes = new Dictionary<string, object>();
            Attributes[key] = value;
        }

        public bool HasAttribute(string key)
        {
            return key != null && Attributes != null && Attributes.ContainsKey(key);
        }

        public void RemoveValue(string key)
        {
            if (HasAttribute(key)) Attributes.Remove(key);
        }

        /// <summary>
        /// The attribute's value converted to T; default(T) when absent or null.
        /// </summary>
        public T GetValue<T>(string key)
        {
            if (!HasAttribute(key)) return default;
            return ConvertValue<T>(Attributes[key]);
        }

        /// <summary>
        /// Same as GetValue.
        /// </summary>
        public T ValueOf<T>(string key)
        {
            return GetValue<T>(key);
        }

        /// <summary>
        /// The "Description" attribute with every "{key}" placeholder replaced by the value of the
        /// attribute of that name (matched case-insensitively); unknown keys are left as they are.
        /// </summary>
        public virtual string GetFormattedDescription()
        {
            var desc = GetValue<string>("Description");
            if (string.IsNullOrEmpty(desc)) return desc ?? "";

            var start = desc.IndexOf('{');
            while (start >= 0)
            {
                var end = desc.IndexOf('}', start + 1);
                if (end < 0) break;
                var key = desc.Substring(start + 1, end - start - 1);
                var found = FindKey(key);
                if (found != null)
                {
                    var val = Attributes[found]?.ToString() ?? "";
                    desc = desc.Substring(0, start) + val + desc.Substring(end + 1);
                    start = desc.IndexOf('{', start + val.Length);
                }
                else
                {
                    start = desc.IndexOf('{', end + 1);
                }
            }
            return desc;
        }

        private string FindKey(string key)
        {
            if (Attributes == null) return null;
            if (Attributes.ContainsKey(key)) return key;
            foreach (var k in Attributes.Keys)
            {
                if (string.Equals(k, key, StringComparison.OrdinalIgnoreCase)) return k;
            }
            return null;
        }

        private static T ConvertValue<T>(object value)
        {
            if (value == null) return default;
            if (value is T typed) return typed;

            var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (target.IsEnum)
            {
                if (value is string s) return (T)Enum.Parse(target, s, true);
                return (T)Enum.ToObject(target, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            if (target == typeof(string)) return (T)(object)value.ToString();
            if (target == typeof(bool) && !(value is string))
            {
                return (T)(object)(Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0);
            }
            // Throws InvalidCastException when the stored value cannot become a T.
            return (T)Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }
}
