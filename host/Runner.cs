using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Host
{
    /// <summary>Starts the game and carries out the typed commands, running frames between them.</summary>
    public static class Runner
    {
        /// <summary>The game time run after each command, so that its effects show.</summary>
        const float SettleTime = 0.1f;
        static GameObject hovered;

        public static bool Ended { get; private set; }

        /// <summary>Loads the content, registers the scenes, loads the first one and runs its first frame. A test may
        /// change the loaded content before the first scene is built; a scene name starts in that scene instead.</summary>
        public static void Start(Action configure = null, string scene = null)
        {
            Ended = false;
            hovered = null;
            Engine.Reset();
            // The content names the game's types, so the game's assembly is loaded first.
            System.Reflection.Assembly.Load(typeof(SessionController).Assembly.GetName());
            Content.LoadFolder(Path.Combine(AppContext.BaseDirectory, "content"));
            Scenes.RegisterAll();
            configure?.Invoke();
            Engine.LoadScene(scene ?? Scenes.First);
            Engine.Run(SettleTime);
        }

        public static void Execute(string line, TextWriter output)
        {
            string[] parts = line.Trim().Split(new[] { ' ' }, 2);
            string verb = parts[0].ToLowerInvariant(), argument = parts.Length > 1 ? parts[1].Trim() : "";
            switch (verb)
            {
                case "":
                    return;
                case "show":
                    Show(output);
                    return;
                case "click":
                    Pointer(argument, output, go => ExecuteEvents.ExecuteHierarchy(go, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler) != null);
                    break;
                case "hover":
                    Pointer(argument, output, Hover);
                    break;
                case "select":
                    Pointer(argument, output, Select);
                    break;
                case "key":
                    if (InputSystem.PerformAction(argument) == 0) output.WriteLine($"no enabled action named '{argument}'");
                    break;
                case "press":
                    Press(argument, output);
                    break;
                case "set":
                    Set(argument, output);
                    break;
                case "wait":
                    if (float.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds)) Engine.Run(seconds);
                    else output.WriteLine($"wait takes seconds, not '{argument}'");
                    break;
                case "quit":
                    End();
                    return;
                default:
                    output.WriteLine($"unknown command '{verb}' (show, click, hover, select, key, press, set, wait, quit)");
                    return;
            }
            Engine.Run(SettleTime);
            if (Engine.QuitRequested) End();
        }

        static void End()
        {
            Engine.Quit();
            Ended = true;
        }

        static void Pointer(string name, TextWriter output, Func<GameObject, bool> act)
        {
            GameObject target = Engine.SceneObjects.FirstOrDefault(g => g.activeInHierarchy && g.name == name) ?? PointAtLink(name) ?? ByLabel(name);
            if (target == null) output.WriteLine($"nothing active is named '{name}'");
            else if (!act(target)) output.WriteLine($"'{name}' does not answer that");
        }

        /// <summary>A control that shares its name with its siblings (the clones of a list's button prefab) goes by its
        /// label: the first active control holding an active text that reads exactly the name.</summary>
        static GameObject ByLabel(string name) => Engine.SceneObjects
            .Where(g => g.activeInHierarchy && g.GetComponent<TMP_Text>() is TMP_Text text && text.enabled && text.text == name)
            .Select(g => g.GetComponentInParent<Selectable>()).FirstOrDefault(s => s != null)?.gameObject;

        /// <summary>A rich-text link (a dialogue choice) has no object of its own: a name that matches a link's text in an
        /// active text, or for a numbered link ("1. Take it") its number or its text after the number, moves the pointer
        /// over that link and names the text.</summary>
        static GameObject PointAtLink(string name)
        {
            foreach (GameObject go in Engine.SceneObjects.Where(g => g.activeInHierarchy && !Engine.IsPlaceholder(g)))
            {
                TMP_Text text = go.GetComponent<TMP_Text>();
                if (text == null || !text.enabled) continue;
                TMP_LinkInfo[] links = text.textInfo.linkInfo;
                for (int i = 0; i < links.Length; i++)
                {
                    string label = links[i].GetLinkText().Trim();
                    int dot = label.IndexOf(". ");
                    bool numbered = dot > 0 && label.Substring(0, dot).All(char.IsDigit);
                    if (label != name && !(numbered && (label.Substring(0, dot) == name || label.Substring(dot + 2) == name))) continue;
                    Vector3 point = TMP_StandInLayout.LinkPoint(text, i);
                    InputSystem.SetPointer(new Vector2(point.x, point.y));
                    return go;
                }
            }
            return null;
        }

        /// <summary>The player presses a control, e.g. "&lt;Keyboard&gt;/k" or "&lt;Gamepad&gt;/buttonSouth" (a pad is plugged
        /// in first if none is).</summary>
        static void Press(string path, TextWriter output)
        {
            if (path.Length == 0)
            {
                output.WriteLine("press takes a control path, e.g. <Keyboard>/k");
                return;
            }
            if (path.StartsWith("<Gamepad>", StringComparison.OrdinalIgnoreCase) && Gamepad.current == null) InputSystem.AddGamepad();
            InputSystem.TypeKey(path);
        }

        /// <summary>The player drags a slider, or picks a dropdown option, to a value: "set NAME VALUE".</summary>
        static void Set(string argument, TextWriter output)
        {
            int space = argument.LastIndexOf(' ');
            if (space <= 0 || !float.TryParse(argument.Substring(space + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
            {
                output.WriteLine($"set takes a name and a number, not '{argument}'");
                return;
            }
            Pointer(argument.Substring(0, space), output, go =>
            {
                Slider slider = go.GetComponent<Slider>();
                if (slider != null && slider.interactable) slider.value = value;
                TMP_Dropdown dropdown = go.GetComponent<TMP_Dropdown>();
                if (dropdown != null && dropdown.interactable) dropdown.value = (int)value;
                return slider != null || dropdown != null;
            });
        }

        static bool Hover(GameObject target)
        {
            if (hovered) ExecuteEvents.Execute(hovered, new PointerEventData(EventSystem.current), ExecuteEvents.pointerExitHandler);
            hovered = target;
            return ExecuteEvents.ExecuteHierarchy(target, new PointerEventData(EventSystem.current), ExecuteEvents.pointerEnterHandler) != null;
        }

        static bool Select(GameObject target)
        {
            if (EventSystem.current == null) return ExecuteEvents.Execute(target, new BaseEventData(EventSystem.current), ExecuteEvents.selectHandler);
            EventSystem.current.SetSelectedGameObject(target);
            return true;
        }

        /// <summary>One line an active object that shows something: its name, text and widget state.</summary>
        static void Show(TextWriter output)
        {
            foreach (GameObject go in Engine.SceneObjects.Where(g => g.activeInHierarchy && !Engine.IsPlaceholder(g)))
            {
                var parts = new List<string>();
                TMP_Text tmp = go.GetComponent<TMP_Text>();
                if (tmp != null && tmp.enabled && !string.IsNullOrEmpty(tmp.text)) parts.Add($"\"{tmp.text.Replace("\n", "\\n")}\"");
                Text legacy = go.GetComponent<Text>();
                if (legacy != null && legacy.enabled && !string.IsNullOrEmpty(legacy.text)) parts.Add($"\"{legacy.text}\"");
                Image image = go.GetComponent<Image>();
                if (image != null && image.enabled && image.sprite != null && !string.IsNullOrEmpty(image.sprite.name)) parts.Add($"[image {image.sprite.name}]");
                Button button = go.GetComponent<Button>();
                if (button != null) parts.Add(button.interactable ? "[button]" : "[button, disabled]");
                Toggle toggle = go.GetComponent<Toggle>();
                if (toggle != null) parts.Add($"[toggle {(toggle.isOn ? "on" : "off")}]");
                Slider slider = go.GetComponent<Slider>();
                if (slider != null) parts.Add($"[slider {slider.value.ToString(CultureInfo.InvariantCulture)}]");
                TMP_Dropdown dropdown = go.GetComponent<TMP_Dropdown>();
                if (dropdown != null)
                    parts.Add($"[dropdown {string.Join(" | ", dropdown.options.Select((o, i) => i == dropdown.value ? $"*{o.text}" : o.text))}]");
                // A unit model's animator (the one its ObjectVisualHandler drives): the parameters set on it.
                Animator animator = go.GetComponent<ObjectVisualHandler>()?.CharacterAnimator;
                if (animator != null && animator.Parameters.Any()) parts.Add($"[animator {string.Join(", ", animator.Parameters)}]");
                if (parts.Count > 0) output.WriteLine($"{go.name}: {string.Join(" ", parts)}");
            }
        }
    }
}
