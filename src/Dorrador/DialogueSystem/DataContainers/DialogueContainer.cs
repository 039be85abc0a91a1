using System.Collections.Generic;
using UnityEngine;

namespace Dorrador.DialogueSystem.DataContainers
{
    /// <summary>
    /// One dialogue graph as an asset: its nodes, the links between them (the first link points at
    /// the entry node), and the speakers it names, either as plain names or as data cards matched
    /// by DisplayName. Lists and arrays start empty, so a new container serializes without nulls.
    /// </summary>
    [CreateAssetMenu(menuName = "Dialogue/Dialogue Container")]
    public class DialogueContainer : ScriptableObject
    {
        public List<NodeLinkData> NodeLinks = new List<NodeLinkData>();
        public List<DialogueNodeData> DialogueNodeData = new List<DialogueNodeData>();
        public List<ExposedProperty> ExposedProperties = new List<ExposedProperty>();
        public List<CommentBlockData> CommentBlockData = new List<CommentBlockData>();
        public string[] SpeakerNames = new string[0];
        public DataCard[] SpeakerDataCards = new DataCard[0];
    }
}
