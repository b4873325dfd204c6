/*
 * Sizes a list row to the height of its text plus Padding and places it at a vertical offset, for
 * a list that stacks its rows itself.
 */
using TMPro;
using UnityEngine;

namespace NorsaVio.UI
{
    public class CustomListItem : MonoBehaviour
    {
        public TMP_Text Text;

        public float Padding = 50;

        public void SetVerticalOffset(float offset)
        {
            (transform as RectTransform).anchoredPosition = new Vector2(0, offset);
        }

        /// <summary>
        /// A text height of 120 with the default Padding gives 170.
        /// </summary>
        public float ItemHeight => Text.bounds.size.y + Padding;

        public void Refresh()
        {
            var rt = transform as RectTransform;
            rt.sizeDelta = new Vector2(rt.sizeDelta.x, ItemHeight);
        }
    }
}
