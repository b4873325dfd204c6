/*
 * A list row that shows a label, with an optional count, and exposes its RectTransform size and
 * position so a panel can stack rows.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace NorsaVio.UI
{
    public class MagicListItem : MonoBehaviour
    {
        public TMP_Text Text;
        public Button CastButton;

        private RectTransform _rectTransform;

        public void Init(string label)
        {
            _rectTransform = GetComponent<RectTransform>();
            Text.text = label ?? "";
        }

        public void Init(string label, int count)
        {
            _rectTransform = GetComponent<RectTransform>();

            // A count of zero or more is appended in brackets; a negative count shows the label
            // alone.
            if (count >= 0)
                Text.text = $"{label} ({count})";
            else
                Text.text = label ?? "";
        }

        public Vector2 Size => _rectTransform.sizeDelta;

        public Vector2 Position
        {
            set => _rectTransform.anchoredPosition = value;
        }
    }
}
