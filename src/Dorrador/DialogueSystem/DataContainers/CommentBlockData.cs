/*
 * Serializable record for a dialogue graph comment block: its position, a title defaulting to
 * "Comment Block" and the strings naming its child nodes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dorrador.DialogueSystem.DataContainers
{
    [System.Serializable]
    public class CommentBlockData
    {
        public Vector2 Position;
        public List<string> ChildNodes = new List<string>();
        public string Title = "Comment Block";
    }
}
