/*
 * Serializable event attached to dialogue data, stored as four strings, where the constructor's
 * eventType argument is stored in EType, separate from Type.
 */
namespace Dorrador.DialogueSystem.DataContainers
{
    [System.Serializable]
    public class DialogueEvent
    {
        public string ID;
        public string Type;
        public string Value;
        public string EType;

        public DialogueEvent(string iD, string type, string value, string eventType)
        {
            ID = iD;
            Type = type;
            Value = value;
            EType = eventType;
        }
    }
}
