using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// The dialogue box that the world map, the camp, the battle and the run build into their canvas (call it
        /// inside the scene's build; the box starts hidden, as the callers open it with DialogueCanvas.SetActive and
        /// SetupDialogue). Its objects: "DialogueCanvas" (DialogueController; the caller's DialogueCanvas is this
        /// object), the two portraits "SpeakerLeft"/"SpeakerRight" (Animator, Image, Speaker), "SpeakerName", and a
        /// scroll view holding "DialogueHistory" and "DialogueText": the typed line with the choices under it as
        /// &lt;link&gt; tags, which OpenTextLinks answers (a click picks the link under the pointer; see Runner's
        /// click on a link's text). The scene's ColorManager is made here when the scene has none.
        /// </summary>
        public static DialogueController BuildDialogueUI(Transform parent)
        {
            SessionController session = Session;

            if (Object.FindObjectsOfType<ColorManager>(true).Length == 0) DialogueColors(Add<ColorManager>("ColorManager", parent));

            GameObject canvas = Obj("DialogueCanvas", parent, false);
            var controller = canvas.AddComponent<DialogueController>();
            controller.SessionController = session;
            controller.GameDesign = session.GameDesignCard;
            controller.HoverLinkSound = Clip("DialogueHoverLink");
            controller.ClickLinkSound = Clip("DialogueClickLink");

            var sounds = Add<DialogueSounds>("DialogueSounds", canvas.transform);
            sounds.DialogueController = controller;
            sounds.sounds = new[] { "EncounterCompleted", "GainLoot", "Occurrence", "Whispers", "Flute", "Gold" }.Select(Clip).ToArray();
            sounds.music = new[] { "DialogueMusic", "CreepyMusic" }.Select(Clip).ToArray();
            controller.DialogueSounds = sounds;

            controller.speakerLeftAnimator = Portrait("SpeakerLeft", canvas.transform, controller, "Left");
            controller.speakerRightAnimator = Portrait("SpeakerRight", canvas.transform, controller, "Right");

            var parser = Add<DialogueParser>("DialogueParser", canvas.transform);
            parser.DialogueController = controller;
            parser.SpeakerNameText = Text("SpeakerName", canvas.transform);
            parser.ContinueDialogueText = "[continue]";

            parser.scrollRect = Add<ScrollRect>("DialogueScroll", canvas.transform);
            GameObject content = Obj("DialogueContent", parser.scrollRect.transform);
            content.AddComponent<VerticalLayoutGroup>();
            content.AddComponent<ContentSizeFitter>();
            parser.scrollRect.content = (RectTransform)content.transform;
            parser.historyText = Text("DialogueHistory", content.transform);
            parser.dialogueText = Text("DialogueText", content.transform);

            var typewriter = parser.dialogueText.gameObject.AddComponent<TypewriterUI>();
            typewriter._tmpProText = parser.dialogueText;
            typewriter.DialogueParser = parser;
            Engine.Assign(typewriter, "optionData", Options);
            parser.TypewriterUI = typewriter;

            var links = parser.dialogueText.gameObject.AddComponent<OpenTextLinks>();
            links.text = parser.dialogueText;
            links.DialogueController = controller;

            parser.continuePreviewButton = Obj("ContinuePreview", canvas.transform, false);

            controller.DialogueParser = parser;
            return controller;
        }

        static Animator Portrait(string name, Transform parent, DialogueController controller, string side)
        {
            var animator = Add<Animator>(name, parent);
            animator.gameObject.AddComponent<Image>();
            var speaker = animator.gameObject.AddComponent<Speaker>();
            speaker.DialogueController = controller;
            speaker.Side = side;
            return animator;
        }

        static AudioClip Clip(string name) => new AudioClip { name = name, length = 0.5f };

        /// <summary>The dialogue colours as the scene's inspector sets them: the choices stand out from the text, and
        /// a choice taken before differs from a new one.</summary>
        static void DialogueColors(ColorManager colors)
        {
            colors.text = new Color32(230, 225, 210, 255);
            colors.textDescription = new Color32(170, 165, 150, 255);
            colors.requirement = new Color32(200, 120, 60, 255);
            colors.linkActive = new Color32(240, 200, 90, 255);
            colors.linkHover = new Color32(255, 255, 255, 255);
            colors.linkDisabled = new Color32(110, 110, 110, 255);
            colors.linkSelectedPreviously = new Color32(150, 140, 110, 255);
            colors.gainedItem = new Color32(120, 200, 120, 255);
            colors.character0 = new Color32(120, 170, 230, 255);
            colors.character1 = new Color32(230, 130, 120, 255);
            colors.character2 = new Color32(180, 130, 220, 255);
        }
    }
}
