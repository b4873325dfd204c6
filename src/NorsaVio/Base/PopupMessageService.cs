/*
 * Shows an error popup whose text is an error message followed by optional advice lines. It logs
 * each line and hides itself after three seconds or when its button is clicked. Its height is
 * fitted to the text one frame later by a coroutine run through AsyncProvider.
 */
using System.Collections;
using System.Collections.Generic;
using NorsaVio.Services;
using TMPro;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using Zenject;

namespace NorsaVio.Base
{
    public class PopupMessageService : MonoBehaviour
    {
        public RectTransform MessageBase;
        public TMP_Text Text;
        public Button HideMessageButton;

        [Inject]
        private readonly AsyncProvider _asyncProvider;

        private const float Padding = 20;
        private float _delay;
        
        private void Start()
        {
            HideMessageButton.onClick.AddListener(delegate { Show(false); });
        }

        private void Show(bool show)
        {
            gameObject.SetActive(show);
        }

        public void ShowMessage(string err, string[] errors = null)
        {
            Analytics.CustomEvent("APIError", new Dictionary<string, object>
            {
                { "message", err}
            });
            // Each new message restarts the countdown, so a burst of errors keeps the popup open
            // until three seconds after the last one.
            _delay = 3;
            Show(true);

            LoggingManager.AddLog(LogType.ResponseError, err);

            string message = err;
            if (errors != null)
                foreach (string error in errors)
                {
                    message += "\n" + error;
                    LoggingManager.AddLog(LogType.ResponseAdvice, error);
                }

            Text.text = message;
            _asyncProvider.StartAsync(UpdateMessage());
        }

        private IEnumerator UpdateMessage()
        {
            // Waiting until the end of the frame lets Text.bounds reflect the newly assigned text.
            // Height becomes text height plus Padding, so a 60-unit text block gives 80.
            yield return new WaitForEndOfFrame();
            MessageBase.sizeDelta = new Vector2(MessageBase.sizeDelta.x, Text.bounds.size.y + Padding);
        }

        private void Update()
        {
            if (_delay > 0)
            {
                // The countdown uses MyTime.DeltaTime, and Update does not run while the object is
                // inactive.
                _delay -= MyTime.DeltaTime;
                if (_delay <= 0)
                    gameObject.SetActive(false);
            }
        }
    }
}
