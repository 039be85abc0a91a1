using Newtonsoft.Json;

namespace Nest.Core.Util
{
    /// <summary>
    /// Turns objects into JSON text and back. The text records each object's type, so the object
    /// read back has the same classes as the one written.
    /// </summary>
    public static class Serializer
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.All,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        public static string SerializeToString(object value)
        {
            return JsonConvert.SerializeObject(value, Settings);
        }

        public static object DeserializeFromString(string text)
        {
            return JsonConvert.DeserializeObject(text, Settings);
        }
    }
}
