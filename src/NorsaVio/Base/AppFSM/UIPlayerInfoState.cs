/*
 * Application state that shows the player info panel after hiding the chat, map, overlay, login,
 * bag, magic, container and abilities panels. The battle panel and visualizer are left unchanged.
 */
using NorsaVio.Base.AppFSM;
using NorsaVio.UI;
using NorsaVio.UI.Chat;
using NorsaVio.UI.Battle;
using Zenject;
using NorsaVio.Battle;
using NorsaVio.UI.Container;

namespace NorsaVio.Base.AppFSM
{
    public class UIPlayerInfoState : IAppState
    {
        [Inject] readonly ChatPanel            _chatPanel;
        [Inject] readonly MapPanel             _mapPanel;
        [Inject] readonly UIOverlay            _uiOverlay;
        [Inject] readonly LoginPanel           _loginPanel;
        [Inject] readonly BagPanel             _bagPanel;
        [Inject] readonly MagicPanel           _magicPanel;
        [Inject] readonly ContainerPanel       _container;
        [Inject] readonly AbilsPanel          _abilsPanel;
        [Inject] readonly PlayerInfoPanel     _playerInfoPanel;

        public void Enter()
        {
            _chatPanel.Show(false);
            _mapPanel.Show(false);
            _uiOverlay.Show(false);
            _loginPanel.Show(false);
            _bagPanel.Show(false);
            _magicPanel.Show(false);
            _container.Show(false);
            _abilsPanel.Show(false);
            _playerInfoPanel.Show(true);
        }

        /// <summary>
        /// Exit hides only the player info panel and restores none of the panels that Enter hid.
        /// </summary>
        public void Exit()
        {
            _playerInfoPanel.Show(false);
        }
    }
}
