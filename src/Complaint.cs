/*
 * Forwards a pointer press on this element to the PopupMenu on its parent, which sends a chat
 * complaint.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class Complaint : MonoBehaviour, IPointerDownHandler
{
    private PopupMenu _popupMenu;

    private void Start()
    {
        _popupMenu = transform.parent.GetComponent<PopupMenu>();
    }


    public void OnPointerDown(PointerEventData eventData)
    {
        _popupMenu.Complaint();
    }
}
