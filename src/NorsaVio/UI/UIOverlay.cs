/*
 * Runs the main gameplay HUD: its buttons move the application state machine to the map, chat,
 * logs, bag, magic, abilities, player info and settings states, send a heal request, or raise the
 * AutoMove and StartScan events for other code. Start wires these once and hides the bag, magic,
 * scan and heal buttons when the launcher config disables them. Incoming chat messages make the
 * chat button blink, and each frame the minimap and compass turn with the camera's yaw. Other code
 * pushes coordinates, compass text and button visibility in through the public setters.
 */
using System;
using System.Collections;
using NorsaVio.Base.AppFSM;
using NorsaVio.Gameplay;
using NorsaVio.Network;
using NorsaVio.Network.Requests;
using NorsaVio.Services;
using NorsaVio.UI.Chat;
using NorsaVio.UI.Components;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace NorsaVio.UI
{
    public class UIOverlay : MonoBehaviour
    {
        public UISwitch MoveModeSwitch;
        public Button MinimapButton;
        public Button ChatButton;
        public Button BagButton;
        public Button AutoMoveButton;
        public Button HealButton;
        public Button MagicButton;
        public Button AbilsButton;
        public Button InfoButton;
        public Button ScanButton;

        public TMP_Text CompassLabel;
        public TMP_Text BuildNumberLabel;

        public RectTransform Minimap;
        public RectTransform Compass;

        public Button SettingsButton;
        public Button LogsButton;
        
        /// <summary>
        /// Raised only by the buttons; the overlay does not act on them itself.
        /// </summary>
        public event Action AutoMove;
        public event Action StartScan;

        [Inject] private readonly MinimapCamera _minimapCamera;
        [Inject] private readonly OrbitCamera _camera;
        [Inject] private readonly MapPanel _mapPanel;
        [Inject] private readonly ChatPanel _chatPanel;
        [Inject] private readonly ApplicationFSM _applicationFsm;
        [Inject] private readonly UIChatState _chatState;
        [Inject] private readonly UIMapState _mapState;
        [Inject] private readonly UIBagState _bagState;
        [Inject] private readonly UIMagicState _magicState;
        [Inject] private readonly UIAbilsState _abilsState;
        [Inject] private readonly UISettingsState _settingsState;
        [Inject] private readonly UIPlayerInfoState _playerInfoState;
        [Inject] private readonly PausedState _pausedState;
        [Inject] private readonly GameplayState _gameplayState;
        [Inject] private readonly BagPanel _bagPanel;
        [Inject] private readonly SessionController _sessionController;
        [Inject] private readonly UILogsState _logsState;
        
        private string _appVersion;
        [Inject] private readonly AsyncProvider _asyncProvider;

        private void Start()
        {
            MinimapButton.onClick.AddListener(() => { _applicationFsm.ChangeState(_mapState); });
            ChatButton.onClick.AddListener(() => { _applicationFsm.ChangeState(_chatState); });
            LogsButton.onClick.AddListener(() => { _applicationFsm.ChangeState(_logsState); });
            BagButton.onClick.AddListener(() => { _applicationFsm.ChangeState(_bagState); });
            AutoMoveButton.onClick.AddListener(() => { AutoMove?.Invoke(); });
            HealButton.onClick.AddListener(() =>
            {
                // Heal goes straight to the session as a HealRequest rather than through a state
                // change.
                _sessionController.SendMsg(new HealRequest());
            });
            MagicButton.onClick.AddListener(() => { _applicationFsm.ChangeState(_magicState); });
            AbilsButton.onClick.AddListener(() => { _applicationFsm.ChangeState(_abilsState); });
            _chatPanel.ChatMsgReceived += ChatPanelOnChatMsgReceived;
            ScanButton.onClick.AddListener(() => { StartScan?.Invoke(); });
            InfoButton.onClick.AddListener(() => { _applicationFsm.ChangeState(_playerInfoState); });
            SettingsButton.onClick.AddListener(() => { _applicationFsm.ChangeState(_settingsState); });
            
            // These checks run once in Start; AllowHeal and ShowScanButton can later show a button
            // the config hid.
            BagButton.gameObject.SetActive(!NorsaVio.Launcher.AppConfig.Config.DisableBag);
            MagicButton.gameObject.SetActive(!NorsaVio.Launcher.AppConfig.Config.DisableMagic);
            ScanButton.gameObject.SetActive(!NorsaVio.Launcher.AppConfig.Config.DisableScan);
            HealButton.gameObject.SetActive(!NorsaVio.Launcher.AppConfig.Config.DisableHealBtn);

            // Cached here, so UpdateCoordinates before Start shows an empty version prefix.
            _appVersion = Application.version;
        }

        /// <summary>
        /// Non-null while a blink runs; messages arriving during a blink are ignored rather than
        /// queued.
        /// </summary>
        private Coroutine _chatBtnBlinkCoroutine;

        private void ChatPanelOnChatMsgReceived()
        {
            if (_chatBtnBlinkCoroutine != null)
            {
                return;
            }

            // Started through AsyncProvider rather than this component's StartCoroutine.
            _chatBtnBlinkCoroutine = _asyncProvider.StartAsync(BlinkChatBtn());
        }

        private Color[] ChatMsgBtnColors = new Color[]
        {
            Color.white,
            Color.red
        };

        private IEnumerator BlinkChatBtn()
        {
            // Starts at the red entry, so six steps 0.1 seconds apart go red, white, red, white,
            // red, white and leave the button white after about 0.6 seconds.
            int color = 1;
            for (int i = 0; i < 6; i++)
            {
                yield return new WaitForSeconds(0.1f);

                ChatButton.GetComponent<Image>().color = ChatMsgBtnColors[color];
                color = color == 1 ? 0 : 1;
            }
            // Cleared at the end so the next message can start a new blink.
            _chatBtnBlinkCoroutine = null;
        }

        public void UpdateCoordinates(Vector3 coordinates, Vector2Int chunk)
        {
            // World z is shown as "y": a position of (10, 0, 20) in chunk (1, 2) reads as the
            // version followed by "x: 10 y: 20 [1 2]".
            BuildNumberLabel.text = $"{_appVersion} x: {coordinates.x} y: {coordinates.z} [{chunk.x} {chunk.y}]";
        }
        
        public void SetCompassLabel(string text)
        {
            CompassLabel.text = text;
        }

        public void AllowHeal(bool state)
        {
            HealButton.gameObject.SetActive(state);
        }

        public void AllowBuildInfo(bool state)
        {
            BuildNumberLabel.gameObject.SetActive(state);
        }

        public void Show(bool show)
        {
            gameObject.SetActive(show);
        }

        public void ShowScanButton(bool state)
        {
            ScanButton.gameObject.SetActive(state);
        }

        private void Update()
        {
            var minimapRot = _camera.transform.rotation.eulerAngles;
            // Both are rotated about the screen axis by the camera's yaw, so they turn as the
            // camera orbits.
            Minimap.transform.eulerAngles = new Vector3(0, 0, minimapRot.y);
            Compass.eulerAngles = new Vector3(0, 0, _camera.transform.eulerAngles.y);
        }
    }
}
