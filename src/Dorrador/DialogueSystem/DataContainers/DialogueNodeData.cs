/*
 * Serializable state of one dialogue node: its GUID, title, text, editor position, speaker,
 * requirement with a numeric value, and events. Events has no initializer, so it starts null.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Dorrador.DialogueSystem.DataContainers
{
    [System.Serializable]
    public class DialogueNodeData
    {
        public string NodeGUID;
        public string DialogueTitle;
        public string DialogueText;
        public Vector2 Position;
        public string Requirement;
        public int RequirementValue;
        public string Speaker;
        public List<DialogueEvent> Events;
    }
}
