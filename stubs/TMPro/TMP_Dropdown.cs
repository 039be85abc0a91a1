// Stand-in for TextMesh Pro's TMP_Dropdown: options and value are kept, value changes raise onValueChanged, and
// Show builds the option list from the template (when the scene gives one), whose items select an option.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// A dropdown. Setting value clamps it to [0, options.Count - 1] and raises onValueChanged, as the engine does:
    /// nothing happens when the value is unchanged or there are no options, so the -1 the scripts set when nothing
    /// matches becomes 0. Show clones the (inactive) template under its parent as "Dropdown List" and makes one
    /// item per option from the template's Toggle, its first TMP text set to the option text; turning an item's
    /// toggle on selects that option and hides the list. Without a template Show only marks the dropdown expanded.
    /// </summary>
    public class TMP_Dropdown : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] string m_Text;
            [SerializeField] Sprite m_Image;

            public OptionData() { }
            public OptionData(string text) { m_Text = text; }
            public OptionData(string text, Sprite image) { m_Text = text; m_Image = image; }

            public string text { get => m_Text; set => m_Text = value; }
            public Sprite image { get => m_Image; set => m_Image = value; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] RectTransform m_Template;
        [SerializeField] TMP_Text m_CaptionText;
        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] int m_Value;
        [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();
        [NonSerialized] GameObject m_List;
        [NonSerialized] bool m_Expanded;

        /// <summary>The inactive list template: a child holding a Toggle per option item.</summary>
        public RectTransform template { get => m_Template; set => m_Template = value; }

        /// <summary>Shows the selected option's text.</summary>
        public TMP_Text captionText { get => m_CaptionText; set { m_CaptionText = value; RefreshShownValue(); } }

        public List<OptionData> options
        {
            get => m_Options;
            set { m_Options = value ?? new List<OptionData>(); RefreshShownValue(); }
        }

        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public int value
        {
            get => m_Value;
            set => SetValue(value, true);
        }

        public bool IsExpanded => m_Expanded;

        public void SetValueWithoutNotify(int input) => SetValue(input, false);

        void SetValue(int input, bool sendCallback)
        {
            if (input == m_Value || m_Options.Count == 0) return;
            m_Value = Mathf.Clamp(input, 0, m_Options.Count - 1);
            RefreshShownValue();
            if (sendCallback) m_OnValueChanged.Invoke(m_Value);
        }

        public void RefreshShownValue()
        {
            if (m_CaptionText == null) return;
            m_CaptionText.text = m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value].text ?? "" : "";
        }

        public void AddOptions(List<string> options)
        {
            foreach (string o in options) m_Options.Add(new OptionData(o));
            RefreshShownValue();
        }

        public void AddOptions(List<OptionData> options)
        {
            m_Options.AddRange(options);
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        public void Show()
        {
            if (!IsActive() || !IsInteractable() || m_Expanded) return;
            m_Expanded = true;
            if (m_Template == null) return;
            Toggle templateItem = m_Template.GetComponentInChildren<Toggle>(true);
            if (templateItem == null) return;

            GameObject list = Instantiate(m_Template.gameObject, m_Template.parent);
            list.name = "Dropdown List";
            m_List = list;
            Toggle itemTemplate = list.GetComponentInChildren<Toggle>(true);
            for (int i = 0; i < m_Options.Count; i++)
            {
                int index = i;
                Toggle item = Instantiate(itemTemplate, itemTemplate.transform.parent);
                item.gameObject.SetActive(true);
                item.name = "Item " + i + ": " + (m_Options[i].text ?? "");
                item.SetIsOnWithoutNotify(i == m_Value);
                TMP_Text label = item.GetComponentInChildren<TMP_Text>(true);
                if (label != null) label.text = m_Options[i].text ?? "";
                item.onValueChanged.AddListener(on => OnSelectItem(item, index));
            }
            itemTemplate.gameObject.SetActive(false);
            list.SetActive(true);
        }

        public void Hide()
        {
            if (!m_Expanded) return;
            m_Expanded = false;
            if (m_List != null) Destroy(m_List);
            m_List = null;
            Select();
        }

        void OnSelectItem(Toggle item, int index)
        {
            if (!item.isOn) item.isOn = true;
            value = index;
            Hide();
        }

        public virtual void OnPointerClick(PointerEventData eventData) => Show();

        public virtual void OnSubmit(BaseEventData eventData) => Show();
    }
}
