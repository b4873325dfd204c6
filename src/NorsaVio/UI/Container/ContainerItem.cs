/*
 * A row in the container list that shows a name, a count and a picture. ContainerPanel reads Size
 * and writes Position to stack the rows.
 */
using TMPro;
using UnityEngine;

namespace NorsaVio.UI.Container
{
    public class ContainerItem : MonoBehaviour
    {
        public TMP_Text Label;
        public TMP_Text CountLabel;
        public UnityEngine.UI.RawImage Picture;

        public Vector2 Size => (transform as RectTransform).sizeDelta;

        /// <summary>
        /// Write-only; it sets the anchored position within the parent.
        /// </summary>
        public Vector2 Position
        {
            set
            {
                (transform as RectTransform).anchoredPosition = value;
            }
        }

        public void Init(string name, string count)
        {
            Label.text = name;
            CountLabel.text = count;
        }
    }
}
