/*
 * Serializable link from a dialogue node's named port to a target node, identified by GUIDs.
 */
namespace Dorrador.DialogueSystem.DataContainers
{
    [System.Serializable]
    public class NodeLinkData
    {
        public string BaseNodeGUID;
        public string PortName;
        public string TargetNodeGUID;
        public string BaseNodeTitle;
    }
}
