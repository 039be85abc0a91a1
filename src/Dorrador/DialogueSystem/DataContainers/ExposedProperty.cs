/*
 * Serializable string name/value pair with placeholder defaults, where CreateInstance simply
 * returns a new one holding those defaults.
 */
namespace Dorrador.DialogueSystem.DataContainers
{
    [System.Serializable]
    public class ExposedProperty
    {
        public string PropertyName = "New String";
        public string PropertyValue = "New Value";

        public static ExposedProperty CreateInstance()
        {
            return new ExposedProperty();
        }
    }
}
