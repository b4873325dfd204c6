using UnityEngine.UI;

namespace NorsaVio.UI.Bag
{
    /// <summary>
    /// Collected-items row: a name with its count, and a picture.
    /// </summary>
    public class BagCollectedItem : CustomListItem
    {
        public RawImage Picture;

        public void InitCustomItem(string name, string count)
        {
            Text.text = $"{name} ({count})";
        }

        /// <summary>
        /// Name and picture come from the settings entry for the type; unknown types show the first
        /// entry.
        /// </summary>
        public void Init(string type, string value, Chat.BagPanel.Settings settings)
        {
            var item = settings.GetItemByType(type);
            InitCustomItem(item.Name, value);
            Picture.texture = item.Picture;
        }
    }
}
