/*
 * Builds message dialogs for Zenject: Create instantiates the configured prefab through the
 * container, so its injected members are filled, then passes the text and button configs to
 * MessagePanel.Init and returns the panel. UIInstaller routes MessagePanel.Factory to this class.
 */
using System;
using Zenject;

namespace NorsaVio.UI.MessageDialog
{
    public class MessageFactory : IFactory<string, MessageDialogButton.MessageButtonConfig[], MessagePanel>
    {
        private readonly DiContainer _container;
        private readonly Settings _settings;

        public MessageFactory(DiContainer container, Settings settings)
        {
            _container = container;
            _settings = settings;
        }

        public MessagePanel Create(string text, MessageDialogButton.MessageButtonConfig[] buttons)
        {
            var panel = _container.InstantiatePrefab(_settings.MessagePrefab).GetComponent<MessagePanel>();
            panel.Init(text, buttons);
            return panel;
        }
        
        [Serializable]
        public class Settings
        {
            public MessagePanel MessagePrefab;
        }
    }
}
