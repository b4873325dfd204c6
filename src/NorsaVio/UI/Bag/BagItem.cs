using System;
using UnityEngine;
using UnityEngine.UI;

namespace NorsaVio.UI.Bag
{
    /// <summary>
    /// Bag list row showing the item name. Its Button must be on the same GameObject and raises
    /// Clicked with the item id.
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class BagItem : CustomListItem
    {
        public event Action<int> Clicked;

        public string Description { get; private set; }
        public string PictureUrl { get; private set; }
        public int Type { get; private set; }
        public bool DoubleHanded { get; private set; }

        /// <summary>
        /// Call this once only, because every call adds another onClick listener.
        /// </summary>
        public void Init(int id, int type, string name, string pic, string desc, bool dhand)
        {
            Type = type;
            PictureUrl = pic;
            Description = desc;
            DoubleHanded = dhand;
            Text.text = name;
            GetComponent<Button>().onClick.AddListener(() => { Clicked?.Invoke(id); });
        }
    }
}
