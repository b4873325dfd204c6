/*
 * Application state that hides every injected panel and the battle visualizer on entry. On leaving
 * it only fires the resume callback and does not show anything again.
 */
using NorsaVio.Base.AppFSM;
using NorsaVio.UI;
using NorsaVio.UI.Chat;
using NorsaVio.UI.Battle;
using Zenject;
using NorsaVio.Battle;
using NorsaVio.UI.Container;
using System;

namespace NorsaVio.Base.AppFSM
{
    public class PausedState : IAppState
    {
        [Inject] readonly ApplicationFSM       _applicationFsm;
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

        /// <summary>
        /// Outside code sets this callback and Exit invokes it; if it is still null, Exit does
        /// nothing.
        /// </summary>
        public Action OnResume;

        public void Enter()
        {
            _chatPanel.Show(false);
            _mapPanel.Show(false);
            _uiOverlay.Show(false);
            _loginPanel.Show(false);
            _bagPanel.Show(false);
            _magicPanel.Show(false);
            _battlePanel.Show(false);
            _battleVisualizer.Show(false);
            _container.Show(false);
            _abilsPanel.Show(false);
        }

        /// <summary>
        /// Exit restores no panels, so anything that should be visible again must be shown by the
        /// OnResume handler or by other code.
        /// </summary>
        public void Exit()
        {
            OnResume?.Invoke();
        }
    }
}
