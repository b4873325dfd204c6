using System;
using System.Collections;
using System.Collections.Generic;
using NorsaVio.Base.AppFSM;
using NorsaVio.Network;
using NorsaVio.Services;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace NorsaVio.UI.Chat
{
    /// <summary>
    /// Lists the chat lines the server pushes (cmd "chat" with the ChatMessageData fields), one
    /// ChatMessage row each, stacked from the top. A pressed row opens the PopupMenu, whose
    /// Complaint child reports that line.
    /// </summary>
    public class ChatPanel : MonoBehaviour
    {
        public ChatMessage MessagePrefab;
        public RectTransform MessagesContent;
        public PopupMenu PopupMenu;
        public Button CloseButton;

        public event Action ChatMsgReceived;

        private readonly List<ChatMessage> _messages = new List<ChatMessage>();
        private const float Spacing = 10f;

        [Inject] private readonly AsyncProvider _asyncProvider;
        [Inject] private readonly ApplicationFSM _applicationFsm;

        [Inject]
        public void Construct(SessionController sessionController)
        {
            sessionController.MessageReceived += MessageReceived;

            CloseButton.onClick.AddListener(() => { _applicationFsm.ChangeState(_applicationFsm.PrevState); });
        }

        private void MessageReceived(string message)
        {
            if (APIResponse.GetResponseObject(message).cmd != "chat")
            {
                return;
            }

            var data = APIResponse.GetResponseOfType<ChatMessageData>(message);
            var chatMessage = Instantiate(MessagePrefab, MessagesContent);
            chatMessage.Init($"{data.time} {data.fromnick}: {data.message}", PopupMenu, data.id, data.fromnick);
            _messages.Add(chatMessage);

            // Placement waits a frame so the new row has a measured height.
            _asyncProvider.StartAsync(PlaceMessages());
            ChatMsgReceived?.Invoke();
        }

        public void Show(bool show)
        {
            gameObject.SetActive(show);
        }

        private IEnumerator PlaceMessages()
        {
            yield return new WaitForEndOfFrame();

            var offset = 0f;

            foreach (var item in _messages)
            {
                item.SetVerticalOffset(-offset);
                item.Refresh();
                offset += item.ItemHeight + Spacing;
            }

            MessagesContent.sizeDelta = new Vector2(MessagesContent.sizeDelta.x, offset);
        }
    }
}
