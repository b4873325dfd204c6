/*
 * Application state that shows the quest panel and hides every other injected view, including the
 * battle panel and battle visualizer. Each call sets a different view, so the order of the calls
 * in Enter does not change the result.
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
	public class UIQuestState : IAppState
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
        [Inject] readonly QuestPanel           _questPanel;
        [Inject] readonly AbilsPanel          _abilsPanel;

        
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
			 _questPanel.Show(true);
             _abilsPanel.Show(false);
        }

        /// <summary>
        /// Exit hides only the quest panel, so the overlay and the other panels hidden in Enter
        /// stay hidden until another state shows them.
        /// </summary>
        public void Exit()
        {
           _questPanel.Show(false);
        }
	}
}
