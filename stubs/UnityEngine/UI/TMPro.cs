// Stand-in for TextMesh Pro (TMPro: TMP_Text, TextMeshProUGUI, TMP_InputField,
// TMP_Dropdown); the engine is not available here. Text is not rendered: `bounds` gives a size from
// the text (width = longest line chars * fontSize * 0.5, height = lines * fontSize * 1.2, rich-text
// tags not counted, no word wrap).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        private static readonly Regex Tags = new Regex("<[^<>]+>");

        [SerializeField] protected string m_text = "";
        [SerializeField] protected float m_fontSize = 36f;

        public virtual string text
        {
            get => m_text;
            set => m_text = value ?? "";
        }

        public Bounds bounds => new Bounds(Vector3.zero, Measure());

        internal static string StripTags(string s) => Tags.Replace(s ?? "", "");

        private Vector3 Measure()
        {
            var plain = StripTags(m_text);
            if (plain.Length == 0)
            {
                return Vector3.zero;
            }
            var lines = plain.Split('\n');
            return new Vector3(lines.Max(l => l.TrimEnd('\r').Length) * m_fontSize * 0.5f, lines.Length * m_fontSize * 1.2f, 0f);
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : InputFieldBase
    {
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                m_Text = text;
            }

            public string text
            {
                get => m_Text;
                set => m_Text = value;
            }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private int m_Value;
        /// <summary>
        /// Not serialized here, unlike TMP's serialized event, so it never carries persistent calls
        /// from prefab data and each clone starts with no listeners.
        /// </summary>
        [NonSerialized] private DropdownEvent _onValueChanged;

        public List<OptionData> options => m_Options;

        public DropdownEvent onValueChanged
        {
            get => _onValueChanged ??= new DropdownEvent();
            set => _onValueChanged = value;
        }

        // As in TMP: ignored when unchanged or when there are no options, else clamped to the options.
        public int value
        {
            get => m_Value;
            set => Set(value, true);
        }

        private void Set(int input, bool sendCallback)
        {
            if (input == m_Value || m_Options.Count == 0)
            {
                return;
            }
            m_Value = Mathf.Clamp(input, 0, m_Options.Count - 1);
            RefreshShownValue();
            if (sendCallback)
            {
                onValueChanged.Invoke(m_Value);
            }
        }

        public void AddOptions(List<string> options)
        {
            m_Options.AddRange(options.Select(o => new OptionData(o)));
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        /// <summary>
        /// Empty here, so no caption text or image changes; TMP's writes the selected option's text
        /// and image to the caption. Tests can read that text from ShownText instead.
        /// </summary>
        public void RefreshShownValue()
        {
        }

        internal string ShownText => m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value].text : "";
    }
}
