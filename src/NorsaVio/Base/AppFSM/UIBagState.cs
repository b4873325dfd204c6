/*
 * Application state that shows the bag panel and hides every other injected view, including the
 * battle panel and the battle visualizer.
 */
using UnityEngine;
using NorsaVio.Base.AppFSM;
using NorsaVio.UI;
using NorsaVio.UI.Chat;
using NorsaVio.UI.Battle;
using Zenject;
using NorsaVio.Battle;
using NorsaVio.UI.Container;

namespace NorsaVio.Base.AppFSM
{
	public class UIBagState : IAppState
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
        
		public void Enter()
        {
            _chatPanel.Show(false);
            _mapPanel.Show(false);
            _uiOverlay.Show(false);
            _loginPanel.Show(false);
            _bagPanel.Show(true);
            _magicPanel.Show(false);
            _battlePanel.Show(false);
            _battleVisualizer.Show(false);
            _container.Show(false);
            _abilsPanel.Show(false);
        }

        /// <summary>
        /// Exit hides only the bag panel. The overlay and the other panels hidden in Enter stay
        /// hidden until another state's Enter turns them on.
        /// </summary>
        public void Exit()
        {
			_bagPanel.Show(false);
        }
	}
}
