/*
 * Application state that shows only the magic panel, after hiding the chat, map, overlay, login,
 * bag, container and abilities panels. Unlike the bag state, it leaves the battle panel and battle
 * visualizer unchanged.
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
	public class UIMagicState : IAppState
    {
        [Inject] readonly ChatPanel            _chatPanel;
        [Inject] readonly MapPanel             _mapPanel;
        [Inject] readonly UIOverlay            _uiOverlay;
        [Inject] readonly LoginPanel           _loginPanel;
        [Inject] readonly BagPanel             _bagPanel;
        [Inject] readonly MagicPanel           _magicPanel;
        [Inject] readonly ContainerPanel       _container;
        [Inject] readonly AbilsPanel          _abilsPanel;
        
		public void Enter()
        {
            _chatPanel.Show(false);
            _mapPanel.Show(false);
            _uiOverlay.Show(false);
            _loginPanel.Show(false);
            _bagPanel.Show(false);
            _magicPanel.Show(true);
            _container.Show(false);
            _abilsPanel.Show(false);
        }

        /// <summary>
        /// Only the magic panel is hidden here, so the panels that Enter turned off stay off until
        /// another state shows them.
        /// </summary>
        public void Exit()
        {
			_magicPanel.Show(false);
        }
	}
}
