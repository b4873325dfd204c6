/*
 * A chat line that opens a shared popup menu for its message id and sender when pressed, and
 * closes that menu when the line loses selection.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace NorsaVio.UI.Chat
{
    public class ChatMessage : CustomListItem, IPointerDownHandler, IDeselectHandler
    {
        private PopupMenu _popupMenu;
        private string _idMessage;
        private string _fromnick;

        public void Init(string text, PopupMenu popupMenu, string idMessage, string fromnick)
        {
            Text.text = text;
            _popupMenu = popupMenu;
            _idMessage = idMessage;
            _fromnick = fromnick;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            _popupMenu.Activate(eventData.position, _idMessage, _fromnick);
            // Selecting this object is what makes OnDeselect fire when the user presses elsewhere,
            // which closes the popup.
            EventSystem.current.SetSelectedGameObject(gameObject, eventData);
        }

        public void OnDeselect(BaseEventData eventData)
        {
            _popupMenu.Deactivate();
        }
    }
}
