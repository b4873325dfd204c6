// Stand-in for TextMesh Pro (TMPro: TMP_Text, TextMeshProUGUI, TextMeshPro, TMP_InputField,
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
    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Top = 258,
        TopRight = 260,
        Left = 513,
        Center = 514,
        Right = 516,
        BottomLeft = 1025,
        Bottom = 1026,
        BottomRight = 1028
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        private static readonly Regex Tags = new Regex("<[^<>]+>");

        [SerializeField] protected string m_text = "";
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;

        public virtual string text
        {
            get => m_text;
            set => m_text = value ?? "";
        }

        public float fontSize
        {
            get => m_fontSize;
            set => m_fontSize = value;
        }

        public TextAlignmentOptions alignment
        {
            get => m_textAlignment;
            set => m_textAlignment = value;
        }

        public Bounds bounds => new Bounds(Vector3.zero, Measure());
        public Bounds textBounds => bounds;
        public float preferredWidth => Measure().x;
        public float preferredHeight => Measure().y;

        internal static string StripTags(string s) => Tags.Replace(s ?? "", "");

        public void SetText(string value) => text = value;

        public void ForceMeshUpdate()
        {
        }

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

    public class TextMeshPro : TMP_Text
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
        [NonSerialized] private DropdownEvent _onValueChanged;

        public DropdownEvent onValueChanged
        {
            get => _onValueChanged ??= new DropdownEvent();
            set => _onValueChanged = value;
        }

        public List<OptionData> options
        {
            get => m_Options;
            set
            {
                m_Options = value ?? new List<OptionData>();
                RefreshShownValue();
            }
        }

        // As in TMP: ignored when unchanged or when there are no options, else clamped to the options.
        public int value
        {
            get => m_Value;
            set => Set(value, true);
        }

        public void SetValueWithoutNotify(int input) => Set(input, false);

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

        public void RefreshShownValue()
        {
        }

        internal string ShownText => m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value].text : "";
    }
}
