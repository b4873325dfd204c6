/*
 * Defines the screen states that ApplicationFSM switches between. Each state gets its panels by
 * Zenject field injection and, in Enter and Exit, calls Show(true) or Show(false) on them to set
 * which UI is visible. ApplicationFSM runs the old state's Exit before the new state's Enter, so
 * after a switch the screen shows whatever Exit left plus what Enter changed. LoadingState,
 * GameplayState, ConnectionErrorState and BattleState hide a broad list of panels on entry.
 * LoginState and CraftProgressState touch only their own panels and keep whatever the previous
 * state left.
 */
using NorsaVio.UI;
using NorsaVio.Battle;
using NorsaVio.Gameplay;
using NorsaVio.UI.Battle;
using NorsaVio.UI.Chat;
using Zenject;
using ContainerPanel = NorsaVio.UI.Container.ContainerPanel;
using QuestPanel = NorsaVio.UI.Container.QuestPanel;

namespace NorsaVio.Base.AppFSM
{
    public class LoadingState : IAppState
    {
        [Inject]
        private readonly LoadingPanel _loadingPanel;
        [Inject]
        private readonly ChatPanel _chatPanel;
        [Inject]
        private readonly MapPanel _mapPanel;
        [Inject]
        private readonly UIOverlay _uiOverlay;
        [Inject]
        private readonly LoginPanel _loginPanel;
        [Inject]
        private readonly BagPanel _bagPanel;
        [Inject]
        private readonly BattlePanel _battlePanel;
        [Inject]
        private readonly MagicPanel _magicPanel;
        [Inject]
        private readonly IBattleVisualizer _battleVisualizer;
        [Inject]
        private readonly ContainerPanel _container;
        [Inject]
        private readonly ProgressVisualizerPanel _progressVisualizer;
        [Inject]
        private readonly QuestPanel _questPanel;
        [Inject]
        private readonly AbilsPanel _abilsPanel;
        [Inject]
        private readonly CraftProgressPanel _craftProgress;

        public void Enter()
        {
            // The loading panel is shown first. The hides that follow also cover the quest,
            // progress and craft progress panels, which GameplayState's Enter does not hide.
            _loadingPanel.Show(true);
            
            _chatPanel.Show(false);
            _mapPanel.Show(false);
            _uiOverlay.Show(false);
            _loginPanel.Show(false);
            _bagPanel.Show(false);
            _magicPanel.Show(false);
            _battlePanel.Show(false);
            _battleVisualizer.Show(false);
            _container.Show(false);
            _progressVisualizer.Show(false);
            _questPanel.Show(false);
            _abilsPanel.Show(false);
            _craftProgress.Show(false);
        }

        public void Exit()
        {
            // Only the loading panel is hidden, so the next state starts from the all-hidden
            // layout that Enter produced.
            _loadingPanel.Show(false);
        }
    }

    public class LoginState : IAppState
    {
        [Inject]
        private readonly ChatPanel _chatPanel;
        [Inject]
        private readonly MapPanel _mapPanel;
        [Inject]
        private readonly UIOverlay _uiOverlay;
        [Inject]
        private readonly LoginPanel _loginPanel;
        [Inject]
        private readonly BagPanel _bagPanel;
        [Inject]
        private readonly BattlePanel _battlePanel;
        [Inject]
        private readonly MagicPanel _magicPanel;
        [Inject]
        private readonly IBattleVisualizer _battleVisualizer;
        [Inject]
        private readonly ContainerPanel _container;
        [Inject]
        private readonly ProgressVisualizerPanel _progressVisualizer;
        [Inject]
        private readonly QuestPanel _questPanel;
        [Inject]
        private readonly AbilsPanel _abilsPanel;
        [Inject]
        private readonly CraftProgressPanel _craftProgress;

        public void Enter()
        {
            // Only the login panel changes, so other panels stay as the previous state left them;
            // after LoadingState that means all of them are hidden.
            _loginPanel.Show(true);
        }

        public void Exit()
        {
            _loginPanel.Show(false);
        }
    }

    public class GameplayState : IAppState
    {
        [Inject]
        private readonly ChatPanel _chatPanel;
        [Inject]
        private readonly MapPanel _mapPanel;
        [Inject]
        private readonly UIOverlay _uiOverlay;
        [Inject]
        private readonly LoginPanel _loginPanel;
        [Inject]
        private readonly BagPanel _bagPanel;
        [Inject]
        private readonly LocalPlayerController _localPlayer;
        [Inject]
        private readonly AppController _appController;
        [Inject]
        private readonly BattlePanel _battlePanel;
        [Inject]
        private readonly IBattleVisualizer _battleVisualizer;
        [Inject]
        private readonly MagicPanel _magicPanel;
        [Inject]
        private readonly ContainerPanel _container;
        [Inject]
        private readonly AbilsPanel _abilsPanel;
        [Inject]
        private readonly SettingsPanel _settingsPanel;

        public void Enter()
        {
            // Resets to the in-world layout: of the panels listed, only the UI overlay ends up
            // shown, and the chat, map, bag, magic, container, abilities and settings panels are
            // closed if they were open before.
            _chatPanel.Show(false);
            _mapPanel.Show(false);
            _uiOverlay.Show(true);
            _loginPanel.Show(false);
            _bagPanel.Show(false);
            _magicPanel.Show(false);
            _battlePanel.Show(false);
            _battleVisualizer.Show(false);
            _container.Show(false);
            _abilsPanel.Show(false);
            _settingsPanel.Show(false);
        }

        public void Exit()
        {
            // Movement is halted on every exit, so any state entered from gameplay starts with
            // AppController's auto-move and the local player stopped; the overlay is hidden
            // afterwards.
            _appController.StopAutoMove();
            _localPlayer.Stop();
            _uiOverlay.Show(false);
        }
    }

    public class ConnectionErrorState : IAppState
    {
        [Inject] 
        private readonly ApplicationFSM _applicationFsm;
        [Inject]
        private readonly ChatPanel _chatPanel;
        [Inject]
        private readonly MapPanel _mapPanel;
        [Inject]
        private readonly UIOverlay _uiOverlay;
        [Inject]
        private readonly LoginPanel _loginPanel;
        [Inject]
        private readonly BagPanel _bagPanel;
        [Inject]
        private readonly BattlePanel _battlePanel;
        [Inject]
        private readonly MagicPanel _magicPanel;
        [Inject]
        private readonly IBattleVisualizer _battleVisualizer;
        [Inject]
        private readonly ContainerPanel _container;
        [Inject]
        private readonly AbilsPanel _abilsPanel;

        public void Enter()
        {
            // Hides the same panels that BattleState resets but shows none of them, so no panel
            // from this list is visible while in this state.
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
        /// Nothing is restored on exit; the following state's Enter decides what becomes visible.
        /// </summary>
        public void Exit()
        {

        }
    }

    public class BattleState : IAppState
    {
        [Inject]
        private readonly ChatPanel _chatPanel;
        [Inject]
        private readonly MapPanel _mapPanel;
        [Inject]
        private readonly UIOverlay _uiOverlay;
        [Inject]
        private readonly LoginPanel _loginPanel;
        [Inject]
        private readonly BagPanel _bagPanel;
        [Inject]
        private readonly BattlePanel _battlePanel;
        [Inject]
        private readonly IBattleVisualizer _battleVisualizer;
        [Inject]
        private readonly MagicPanel _magicPanel;
        [Inject]
        private readonly ContainerPanel _container;
        [Inject]
        private readonly AbilsPanel _abilsPanel;
        
        public void Enter()
        {
            _chatPanel.Show(false);
            _mapPanel.Show(false);
            _uiOverlay.Show(false);
            _loginPanel.Show(false);
            _bagPanel.Show(false);
            _magicPanel.Show(false);
            // The battle panel and the bound IBattleVisualizer, whose implementation the installer
            // chooses, are the only items this Enter shows.
            _battlePanel.Show(true);
            _battleVisualizer.Show(true);
            _container.Show(false);
            _abilsPanel.Show(false);
        }

        public void Exit()
        {
            _battlePanel.Show(false);
            _battleVisualizer.Show(false);
        }
    }
    
    public class CraftProgressState : IAppState
    {
        [Inject]        
        private readonly CraftProgressPanel _progressVisualizer;
        [Inject]
        private readonly UIOverlay _uiOverlay;

        public void Enter()
        {
            // The overlay must be shown again because, when coming from gameplay,
            // GameplayState.Exit has already run and hidden it. For example, Gameplay to
            // CraftProgress: Exit hides the overlay, then this line shows it.
            _uiOverlay.Show(true);
            _progressVisualizer.Show(true);
        }

        public void Exit() 
        {
            // Only the craft progress panel is hidden; the overlay stays shown for whichever state
            // comes next.
            _progressVisualizer.Show(false);
        }
    }
}
