/*
 * Application state that shows the settings panel and hides every other injected view, including
 * the battle panel and battle visualizer. The settings panel is turned on last, after all the
 * others are off.
 */
using NorsaVio.UI;
using NorsaVio.UI.Chat;
using NorsaVio.UI.Battle;
using Zenject;
using NorsaVio.Battle;
using NorsaVio.UI.Container;

namespace NorsaVio.Base.AppFSM
{
	public class UISettingsState : IAppState
    {
        [Inject] readonly ChatPanel            _chatPanel;
        [Inject] readonly MapPanel             _mapPanel;
        [Inject] readonly UIOverlay            _uiOverlay;
        [Inject] readonly LoginPanel           _loginPanel;
        [Inject] readonly BagPanel             _bagPanel;
        [Inject] readonly BattlePanel          _battlePanel;
        [Inject] readonly MagicPanel           _magicPanel;
        [Inject] readonly IBattleVisualizer    _battleVisualizer;
        [Inject] readonly ContainerPanel       _container;
        [Inject] readonly AbilsPanel          _abilsPanel;
        [Inject] readonly SettingsPanel   _settingsPanel;

		public void Enter()
        {
            _chatPanel.Show(false);
            _mapPanel.Show(false);
            _uiOverlay.Show(false);
            _loginPanel.Show(false);
            _bagPanel.Show(false);
            _battlePanel.Show(false);
            _magicPanel.Show(false);
            _battleVisualizer.Show(false);
            _container.Show(false);
            _abilsPanel.Show(false);
            _settingsPanel.Show(true);
        }

        /// <summary>
        /// Exit hides only the settings panel and shows nothing back, so what appears next depends
        /// on the state that is entered afterwards.
        /// </summary>
        public void Exit()
        {
			_settingsPanel.Show(false);
        }
	}
}
