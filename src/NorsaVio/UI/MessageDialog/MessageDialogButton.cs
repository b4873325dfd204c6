/*
 * Labels a dialog button and wires its click to the action in a MessageButtonConfig.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace NorsaVio.UI.MessageDialog
{
    [RequireComponent(typeof(Button))]
    public class MessageDialogButton : MonoBehaviour
    {
        public TMP_Text Label;

        public void Init(MessageButtonConfig config)
        {
            Label.text = config.Label;
            // Each Init adds another listener, so calling it twice on the same button runs the
            // action twice per click.
            GetComponent<Button>().onClick.AddListener(() => { config.OnClick(); });
        }

        public class MessageButtonConfig
        {
            public string Label;
            public Action OnClick;

            public MessageButtonConfig(string label, Action action = null)
            {
                Label = label;
                OnClick = action;
            }
        }
    }
}
