/*
 * Registers the UI panels with Zenject. Each bind creates one instance of its panel from the
 * prefab set in the inspector, shared by every class that injects that type, and the message
 * dialog binding sends MessagePanel.Factory.Create calls to MessageFactory so each dialog is a new
 * prefab instance.
 */
using NorsaVio.Base;
using NorsaVio.UI;
using NorsaVio.UI.MessageDialog;
using UnityEngine;
using Zenject;

namespace NorsaVio.UI
{
    public class UIInstaller : MonoInstaller
    {
        /// <summary>
        /// Prefab references assigned in the inspector; each must hold the component of its field's
        /// type, since FromComponentInNewPrefab looks that component up on the new instance.
        /// </summary>
        [SerializeField] private LoadingPanel _loadingPanel;
        [SerializeField] private LoginPanel _loginPanel;
        [SerializeField] private UIOverlay _uiOverlay;
        [SerializeField] private Chat.ChatPanel _chatPanel;
        [SerializeField] private MapPanel _mapPanel;
        [SerializeField] private SettingsPanel _settingsPanel;
        [SerializeField] private Chat.BagPanel _bagPanel;
        [SerializeField] private NorsaVio.UI.Battle.BattlePanel _battlePanel;
        [SerializeField] private MagicPanel _magicPanel;
        [SerializeField] private NorsaVio.Gameplay.ActionSelector _actionSelector;
        [SerializeField] private PopupMessageService _popupMessage;
        [SerializeField] private Notification _notification;
        [SerializeField] private Container.ContainerPanel _containerPanel;
        [SerializeField] private ProgressVisualizerPanel _progressPanel;
        [SerializeField] private Container.QuestPanel _questPanel;
        [SerializeField] private AbilsPanel _abilsPanel;
        [SerializeField] private CraftProgressPanel _craftProgressPanel;
        [SerializeField] private Chat.LogsPanel _logsPanel;
        [SerializeField] private PlayerInfoPanel _playerInfoPanel;

        public override void InstallBindings()
        {
            // AsSingle instantiates the prefab once, when the type is first resolved, and returns
            // the same component after that; the order of these binds does not set creation order.
            Container.Bind<MapPanel>().FromComponentInNewPrefab(_mapPanel).AsSingle();
            Container.Bind<SettingsPanel>().FromComponentInNewPrefab(_settingsPanel).AsSingle();
            Container.Bind<UIOverlay>().FromComponentInNewPrefab(_uiOverlay).AsSingle();
            Container.Bind<LoginPanel>().FromComponentInNewPrefab(_loginPanel).AsSingle();
            Container.Bind<LoadingPanel>().FromComponentInNewPrefab(_loadingPanel).AsSingle();
            Container.Bind<Chat.ChatPanel>().FromComponentInNewPrefab(_chatPanel).AsSingle();
            Container.Bind<Chat.BagPanel>().FromComponentInNewPrefab(_bagPanel).AsSingle();
            Container.Bind<NorsaVio.UI.Battle.BattlePanel>().FromComponentInNewPrefab(_battlePanel).AsSingle();
            Container.Bind<MagicPanel>().FromComponentInNewPrefab(_magicPanel).AsSingle();
            Container.Bind<NorsaVio.Gameplay.ActionSelector>().FromComponentInNewPrefab(_actionSelector).AsSingle();
            Container.Bind<PopupMessageService>().FromComponentInNewPrefab(_popupMessage).AsSingle();
            Container.Bind<Notification>().FromComponentInNewPrefab(_notification).AsSingle();
            Container.Bind<Container.ContainerPanel>().FromComponentInNewPrefab(_containerPanel).AsSingle();
            // The progress panels are singles too, so every caller drives the same panel and its
            // timer.
            Container.Bind<ProgressVisualizerPanel>().FromComponentInNewPrefab(_progressPanel).AsSingle();
            Container.Bind<Container.QuestPanel>().FromComponentInNewPrefab(_questPanel).AsSingle();
            Container.Bind<AbilsPanel>().FromComponentInNewPrefab(_abilsPanel).AsSingle();
            Container.Bind<CraftProgressPanel>().FromComponentInNewPrefab(_craftProgressPanel).AsSingle();
            Container.Bind<Chat.LogsPanel>().FromComponentInNewPrefab(_logsPanel).AsSingle();
            Container.Bind<PlayerInfoPanel>().FromComponentInNewPrefab(_playerInfoPanel).AsSingle();

            // Unlike the panels above, this binding makes a new dialog on every Create call,
            // passing the string and button configs through to MessageFactory.Create.
            Container.BindFactory<string, MessageDialogButton.MessageButtonConfig[], MessagePanel, MessagePanel.Factory>()
                .FromFactory<MessageFactory>();
        }
    }
}
