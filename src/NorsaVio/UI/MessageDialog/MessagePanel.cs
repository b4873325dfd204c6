/*
 * A dialog that shows a message with one button per config. It is created through a Zenject
 * factory and destroys itself on Close or Dispose.
 */
using System;
using Zenject;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace NorsaVio.UI.MessageDialog
{
    public class MessagePanel : MonoBehaviour, IDisposable
    {
        public class Factory : Factory<string, MessageDialogButton.MessageButtonConfig[], MessagePanel>
        {
            /// <summary>
            /// Hides the base Create so the buttons can be passed as a params array, letting
            /// callers list configs directly.
            /// </summary>
            public new MessagePanel Create(string text, params MessageDialogButton.MessageButtonConfig[] buttons) => base.Create(text, buttons);
        }

        public TMP_Text Label;
        public MessageDialogButton ButtonPrefab;
        public RectTransform ButtonsContent;

        public void Init(string message, MessageDialogButton.MessageButtonConfig[] buttonsSet)
        {
            Label.text = message;

            // A null set leaves the dialog with no buttons.
            if (buttonsSet != null)
            {
                foreach (var buttonConfig in buttonsSet)
                {
                    var button = Instantiate(ButtonPrefab, ButtonsContent);
                    button.Init(buttonConfig);
                }
            }
        }

        /// <summary>
        /// Same as Dispose: destroys the whole dialog object.
        /// </summary>
        public void Close()
        {
            Dispose();
        }
        
        public void Dispose()
        {
            Destroy(gameObject);
        }
    }
}
