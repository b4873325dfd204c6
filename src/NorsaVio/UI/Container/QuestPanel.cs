/*
 * Shows a quest dialogue driven by session messages. A successful "at_in" opens the quest state
 * and "at_reply" refreshes it; both rebuild the description, picture and answer rows. A successful
 * "at_out" returns to the previous state. Each answer sends its reply index, and a final Exit row
 * sends an exit request.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using NorsaVio.Base.AppFSM;
using NorsaVio.Network;
using NorsaVio.Network.Requests;
using NorsaVio.Network.Responses;
using NorsaVio.Services;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace NorsaVio.UI.Container
{
    public class QuestPanel : MonoBehaviour
    {
        public QuestAnswerItem AnswerItem;
        public RectTransform AnswersContent;
        public RawImage Picture;
        public TMPro.TMP_Text Description;

        [Inject] private readonly ApplicationFSM _applicationFsm;
        [Inject] private readonly UIQuestState _questState;
        
        private readonly List<QuestAnswerItem> _answerItems = new List<QuestAnswerItem>();
        private SessionController _sessionController;
        private const float Padding = 50f;
        private const float Spacing = 5f;
        
        [Inject] private readonly IResourceProvider _resourceProvider;
        [Inject] private readonly IGifProvider _gifProvider;
        
        [Inject]
        public void Construct(SessionController sessionController)
        {
            _sessionController = sessionController;
            _sessionController.MessageReceived += OnMessageReceived;
        }

        private void OnMessageReceived(string message)
        {
            var response = APIResponse.GetResponseObject(message);
            
            // Failed "at_in" and "at_reply" replies leave the current quest view unchanged.
            if (response.a == "at_in" || response.a == "at_reply")
            {
                if (response.Success)
                {
                    if (response.a == "at_in")
                    {
                        _applicationFsm.ChangeState(_questState);
                    }
                    
                    var atQuestResponse = APIResponse.GetResponseOfType<AtQuestResponse>(message);
                    UpdateQuestInfo(atQuestResponse);
                }
            } 
            
            if (response.a == "at_out" && response.Success)
            {
                _applicationFsm.ChangeState(_applicationFsm.PrevState);
            }
        }

        /// <summary>
        /// Destroys the old answer rows and hides the picture before rebuilding, so the picture
        /// shows only if the new description contains an image tag.
        /// </summary>
        private void UpdateQuestInfo(AtQuestResponse atQuestResponse)
        {
            foreach (var item in _answerItems)
            {
                Destroy(item.gameObject);
            }
            
            _answerItems.Clear();
            Picture.gameObject.SetActive(false);
            
            var description = atQuestResponse.quest.description;
            // Only the first image tag is used for the picture.
            var regex = new Regex("<img[^>]*>");
            
            var match = regex.Match(description);
            if (match.Success)
            {
                // The tag's first double-quoted value is taken, whatever attribute it belongs to.
                // For example, `Hi <img src="a/b.gif"> there` gives the path a/b.gif and the text
                // `Hi  there`.
                var imgUrl = new Regex("\".*?\"").Match(match.Value).Value.Replace("\"", string.Empty);
                description = description.Replace(match.Value, string.Empty);
                
                // The extracted path is appended to a fixed content host.
                _resourceProvider.GetResource($"https://content.example/{imgUrl}", (bytes) =>
                {
                    _gifProvider.BuildGif(bytes, (texture) =>
                    {
                        Picture.texture = texture;
                        Picture.gameObject.SetActive(true);
                    });
                });
            }
            
            Description.text = $"<b>{atQuestResponse.quest.header}</b>\n\n{description}";
            
            var offset = Padding;
            
            // Each reply is read as index then label. The click lambda captures its own reply, so
            // each button sends its own index.
            foreach (var reply in atQuestResponse.quest.replies)
            {
                var answerItem = Instantiate(AnswerItem, AnswersContent);
                answerItem.Init(reply[1].ToString());
                answerItem.Clicked += () =>
                {
                    _sessionController.SendMsg(new AtReplyRequest()
                    {
                        idx = reply[0].ToString()
                    });
                };
                answerItem.Position = new Vector2(0, -offset);
                _answerItems.Add(answerItem);
                offset += answerItem.Size.y + Spacing;
            }
            
            // An Exit row is always added after the replies, even when there are none.
            var exitAnswerItem = Instantiate(AnswerItem, AnswersContent);
            exitAnswerItem.Init("Exit");
            exitAnswerItem.Clicked += () =>
            {
                _sessionController.SendMsg(new AtExitRequest());
            };
            
            exitAnswerItem.Position = new Vector2(0, -offset);
            _answerItems.Add(exitAnswerItem);
            // For example, two answers and the exit row, each 40 tall, sit at -50, -95 and -140,
            // giving a content height of 50+45+45+40+50 = 230.
            offset += exitAnswerItem.Size.y + Padding;
            
            AnswersContent.sizeDelta = new Vector2(AnswersContent.sizeDelta.x, offset);
        }

        public void Show(bool show)
        {
            gameObject.SetActive(show);
        }
    }
}
