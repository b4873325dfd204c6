using System;
using UnityEngine;
using UnityEngine.UI;

namespace NorsaVio.UI.Bag
{
    /// <summary>
    /// Worn item drawn in its paper-doll slot: w by h at (x, y) from the top left of the wear
    /// container. Its Button must be on the same GameObject and raises Clicked with the item id.
    /// </summary>
    [RequireComponent(typeof(RawImage), typeof(Button))]
    public class BagWearItem : MonoBehaviour
    {
        public event Action<int> Clicked;

        public string Description { get; private set; }
        public Texture2D Picture { get; private set; }
        public int Type { get; private set; }

        /// <summary>
        /// z is the slot's layer; it does not move the item on screen.
        /// </summary>
        public void Init(int id, int type, string name, string desc, Texture2D texture, float w, float h, float x, float y, float z)
        {
            Type = type;
            Description = desc;
            Picture = texture;
            GetComponent<RawImage>().texture = texture;

            var rectTransform = transform as RectTransform;
            rectTransform.sizeDelta = new Vector2(w, h);
            rectTransform.anchoredPosition = new Vector2(x, -y);

            GetComponent<Button>().onClick.AddListener(() => { Clicked?.Invoke(id); });
        }
    }
}
