/*
 * Context menu for a chat message. Activate moves it to a screen position and stores the message
 * id and sender nickname. Complaint sends both to the server as a complaint and then hides the
 * menu.
 */
using NorsaVio.Network;
using NorsaVio.Network.Requests.Chat;
using TMPro;
using UnityEngine;

public class PopupMenu : MonoBehaviour
{
    [Zenject.Inject] private SessionController _sessionController;

    [SerializeField] private TMP_Text _nickname;

    private RectTransform _rectTransform;
    private string _idMessage;
    private string _fromnick;


    private void Awake()
    {
        _rectTransform = GetComponent<RectTransform>();
    }

    public void Activate(Vector2 position, string idMessage, string fromnick)
    {
        _nickname.text = fromnick;
        _rectTransform.position = position;
        _idMessage = idMessage;
        _fromnick = fromnick;
    }

    public void Deactivate()
    {
        // Hiding moves the menu off-screen instead of deactivating it, so its GameObject stays
        // active.
        _rectTransform.position = new Vector3(-1500, 0);
    }

    public void Complaint()
    {
        _sessionController.SendMsg(new ChatMessageComplaintRequest()
        {
            id = _idMessage,
            fromnick = _fromnick
        });

        Deactivate();
    }
}
