using System;
using System.Text.RegularExpressions;
using Nest.Core.Domain.Data;

namespace Nest.Core.Domain.Messages
{
    /// <summary>
    /// A named set of values sent inside another object's attributes (a status effect, for one).
    /// </summary>
    [Serializable]
    public class DataBucketData : AttributeContainer
    {
        public string Name { get; set; }

        /// <summary>
        /// The "Description" attribute.
        /// </summary>
        public string Description => ValueOf<string>("Description");

        /// <summary>
        /// The description with each {key} replaced by the value of that attribute; unknown keys
        /// stay as they are.
        /// </summary>
        public string GetFormattedDescription()
        {
            if (string.IsNullOrEmpty(Description))
            {
                return "";
            }

            return Regex.Replace(Description, "\\{([^{}]+)\\}", match =>
            {
                var key = match.Groups[1].Value;
                var attribute = AttributeOf(key);
                if (attribute == null || attribute.Value == null)
                {
                    return match.Value;
                }

                return attribute.Value.ToString();
            });
        }
    }
}
