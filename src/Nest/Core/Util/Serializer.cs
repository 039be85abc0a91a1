using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Nest.Core.Util
{
    /// <summary>
    /// Turns objects into JSON text and back. The text records each object's type, so the object
    /// read back has the same classes as the one written: subclasses behind a base-typed member,
    /// and numbers and enums kept in object-typed slots (attribute bags) keep their own types.
    /// An object referenced twice in one text is read back as one object. Only members that can
    /// be set are written, since only those can be read back.
    /// </summary>
    public static class Serializer
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.All,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            PreserveReferencesHandling = PreserveReferencesHandling.Objects,
            ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
            ContractResolver = new SaveContractResolver()
        };

        public static string SerializeToString(object value)
        {
            return JsonConvert.SerializeObject(value, Settings);
        }

        public static object DeserializeFromString(string text)
        {
            return JsonConvert.DeserializeObject(text, Settings);
        }

        /// <summary>
        /// Writes only settable members, and gives object-typed members, lists and dictionaries
        /// the converter that records the type of the primitive values they hold.
        /// </summary>
        private class SaveContractResolver : DefaultContractResolver
        {
            private static readonly JsonConverter Typed = new TypedPrimitiveConverter();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);

                if (property.PropertyType == typeof(object) && property.Converter == null)
                {
                    property.Converter = Typed;
                }

                return property;
            }

            /// <summary>
            /// A type built through its parameterless constructor gets only its settable members
            /// written; a type built through a constructor with parameters (Tuple) keeps them all.
            /// </summary>
            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var contract = base.CreateObjectContract(objectType);
                var builtEmpty = objectType.IsValueType || objectType.GetConstructor(Type.EmptyTypes) != null;
                if (builtEmpty)
                {
                    foreach (var property in contract.Properties)
                    {
                        if (!property.Writable)
                        {
                            property.ShouldSerialize = _ => false;
                        }
                    }
                }

                return contract;
            }

            protected override JsonDictionaryContract CreateDictionaryContract(Type objectType)
            {
                var contract = base.CreateDictionaryContract(objectType);
                if (contract.DictionaryValueType == typeof(object))
                {
                    contract.ItemConverter = Typed;
                }

                return contract;
            }

            protected override JsonArrayContract CreateArrayContract(Type objectType)
            {
                var contract = base.CreateArrayContract(objectType);
                if (contract.CollectionItemType == typeof(object))
                {
                    contract.ItemConverter = Typed;
                }

                return contract;
            }
        }

        /// <summary>
        /// For values in object-typed slots: a primitive that JSON would read back as another type
        /// (int, float, enum, ...) is written as {"$type": ..., "$value": ...}, which the reader
        /// turns back into that type. Anything else is written as usual.
        /// </summary>
        private class TypedPrimitiveConverter : JsonConverter
        {
            public override bool CanRead => false;

            public override bool CanConvert(Type objectType)
            {
                return true;
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                if (value == null)
                {
                    writer.WriteNull();
                    return;
                }

                var type = value.GetType();
                var needsType = type.IsEnum || (type.IsPrimitive && type != typeof(long) && type != typeof(double) && type != typeof(bool))
                    || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(Guid) || type == typeof(TimeSpan);

                if (!needsType)
                {
                    serializer.Serialize(writer, value);
                    return;
                }

                writer.WriteStartObject();
                writer.WritePropertyName("$type");
                writer.WriteValue(TypeName(type));
                writer.WritePropertyName("$value");
                if (type.IsEnum)
                {
                    writer.WriteValue(Convert.ToInt64(value));
                }
                else
                {
                    writer.WriteValue(value);
                }

                writer.WriteEndObject();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }

            private static string TypeName(Type type)
            {
                return type.FullName + ", " + type.Assembly.GetName().Name;
            }
        }
    }
}
