/*
 * Drives the battle screen: it wires its buttons to the battle controller, the application state
 * machine and the magic and abilities panels, then redraws itself from each battle state the
 * controller pushes through UpdateState. Each state update resets the target selector and
 * overlays, shows the result panel when the battle ends, and fills the local player's stats into
 * slot 0. It also rebuilds the combat log with named colors turned into hex tags. Slot 1 holds
 * another player and is filled only when the controller reports a selected player. Update closes
 * popups on outside clicks and counts the round timer down once a second between server updates.
 */
using System;
using System.Collections;
using System.Linq;
using NorsaVio.Battle;
using NorsaVio.Base;
using NorsaVio.Base.AppFSM;
using NorsaVio.Network.Responses;
using NorsaVio.Services;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace NorsaVio.UI.Battle
{
    public class BattlePanel : MonoBehaviour
    {
        /// <summary>
        /// Turned on once the server accepts a turn and turned off again by every state update.
        /// </summary>
        public GameObject BlockingOverlay;

        public GameObject CompletePanel;
        public TMP_Text CompleteLog;
        public Button CompletePanelCloseButton;
        public TMP_Text CompleteMessage;

        public ScrollRect LogScrollRect;
        public ScrollRect CompleteLogScrollRect;
        public TMP_Text LogText;
        public TMP_Text RoundInfo;
        public Button PartSelectorButton;
        public Button AcceptTurnButton;
        public Button ClosePartSelectorButton;

        public Button BagButton;
        public Button MagicButton;
        public Button AbilsButton;
        public Button CapitulateButton;
    
        public TurnTargetSelector TurnTargetSelector;

        [Header("Tactic selector")]
        public RectTransform TacticSelectorPanel;
        public Button TacticStandardButton;
        public Button TacticDefenceButton;
        public Button TacticAttackButton;
        public Button TacticAgressiveButton;

        [Header("Player stats references")]
    
        public GameObject[] PlayerStatsPanel;

        public RawImage[] Picture;

        public TMP_Text[] Username;
        public Image[] Health;
        public Image[] Mana;

        public TMP_Text[] HealthLabel;
        public TMP_Text[] ManaLabel;

        public RawImage[] LHandPic;
        public RawImage[] RHandPic;

        public PlayerBodyPartsConfig[] BodyParts;

        public Color[] InjStateColors;

        public Button[] PlayerInfoButton;
        public Button PlayerInfoPanel;
        public TMP_Text PlayerInfoText;

        /// <summary>
        /// Text for the info popup of slot 0 and slot 1; an entry stays null until UpdateStats has
        /// filled that slot.
        /// </summary>
        private readonly string[] _playerInfo = new string[2];

        [Inject] private readonly AppController _appController;
        private BattleController _battleController;
        [Inject] private readonly IResourceProvider _resourceProvider;
        [Inject] private readonly IGifProvider _gifProvider;
        [Inject] private readonly ApplicationFSM _applicationFsm;
        [Inject] private readonly UIBagState _bagState;
        [Inject] private readonly UIMagicState _magicState;
        [Inject] private readonly UIAbilsState _abilsState;
        [Inject] private readonly GameplayState _gameplayState;
        [Inject] private readonly AsyncProvider _asyncProvider;
        [Inject] private Gameplay.LocalPlayerController _localPlayer;

        /// <summary>
        /// Callback handed over by the magic or abilities panel; each new request replaces it and
        /// nothing clears it.
        /// </summary>
        private Action<int> _selectTactic;
        /// <summary>
        /// Last round seen; it starts at 0, so the first state with round 1 or more clears the
        /// target selector.
        /// </summary>
        private int _currentRound;
        /// <summary>
        /// Seconds left as sent by the server; Update lowers it by one each second until the next
        /// state resets it.
        /// </summary>
        private int _roundTime;
        /// <summary>
        /// Time.time of the last round label refresh, used to limit Update to one refresh per
        /// second.
        /// </summary>
        private float _roundInfoUpdateTime;

        /// <summary>
        /// Zenject calls this after it has injected the fields, so the listeners can already use
        /// _applicationFsm and the injected states.
        /// </summary>
        [Inject]
        void Construct(BattleController battleController, MagicPanel magicPanel, AbilsPanel abilsPanel)
        {
            _battleController = battleController;
            AcceptTurnButton.onClick.AddListener(AcceptTurn);
            PartSelectorButton.onClick.AddListener(() => TurnTargetSelector.Show(true));
            ClosePartSelectorButton.onClick.AddListener(() => TurnTargetSelector.Show(false));
            _battleController.UpdateState += OnUpdateState;
            BagButton.onClick.AddListener(() => _applicationFsm.ChangeState(_bagState));
            MagicButton.onClick.AddListener(() => _applicationFsm.ChangeState(_magicState));
            AbilsButton.onClick.AddListener(() => _applicationFsm.ChangeState(_abilsState));
            CapitulateButton.onClick.AddListener(() => _battleController.Capitulate());
            CompletePanelCloseButton.onClick.AddListener(() => _applicationFsm.ChangeState(_gameplayState));
            battleController.TurnSent += OnTurnSent;
            battleController.PlayerSelected += SelectPlayer;


            magicPanel.SelectTactic += MagicPanelOnSelectTactic;
            abilsPanel.SelectTactic += MagicPanelOnSelectTactic;
            

            // The tactic numbers 0 to 3 go to the callback last handed over by the magic or abilities panel;
            // closing the panel leaves that callback stored.
            TacticStandardButton.onClick.AddListener( () => { _selectTactic?.Invoke(0); TacticSelectorPanel.gameObject.SetActive(false); });
            TacticDefenceButton.onClick.AddListener( () => { _selectTactic?.Invoke(1); TacticSelectorPanel.gameObject.SetActive(false); });
            TacticAttackButton.onClick.AddListener( () => { _selectTactic?.Invoke(2); TacticSelectorPanel.gameObject.SetActive(false); });
            TacticAgressiveButton.onClick.AddListener( () => { _selectTactic?.Invoke(3); TacticSelectorPanel.gameObject.SetActive(false); });

            PlayerInfoPanel.onClick.AddListener(() => PlayerInfoPanel.gameObject.SetActive(false));
            PlayerInfoButton[0].onClick.AddListener(() => ShowPLayerInfo(0));
            PlayerInfoButton[1].onClick.AddListener(() => ShowPLayerInfo(1));

            magicPanel.TurnConfigCast += OnTurnConfigCast;
            abilsPanel.TurnConfigCast += OnTurnConfigCast;

            // Slot 1 stays hidden until SelectPlayer fills it.
            ShowPlayerStats(1, false);
        }

        /// <summary>
        /// Magic or abilities can lift the hit or block limits for the current turn; Clear resets
        /// them when a new round begins.
        /// </summary>
        private void OnTurnConfigCast(bool disableHitLimit, bool disableBlockLimit)
        {
            TurnTargetSelector.SetLimits(disableHitLimit, disableBlockLimit);
        }

        private void ShowPLayerInfo(int player)
        {
            PlayerInfoPanel.gameObject.SetActive(true);
            PlayerInfoText.text = _playerInfo[player];
        }

        private void MagicPanelOnSelectTactic(Action<int> selectTactic)
        {
            _selectTactic = selectTactic;
            TacticSelectorPanel.gameObject.SetActive(true);
        }

        private void OnTurnSent(bool turnAccepted)
        {
            if (turnAccepted)
            {
                BlockingOverlay.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Only other players go into slot 1; the local player's slot 0 is filled from the state's
        /// unbs list.
        /// </summary>
        private void SelectPlayer(BattleStateResponse.Player player)
        {
            if (player.id != _localPlayer.PlayerData.Uid)
            {
                UpdateStats(1, player);
            }
        }

        /// <summary>
        /// Sends a snapshot of every toggle; the overlay is raised only if TurnSent later reports
        /// that the turn was accepted.
        /// </summary>
        private void AcceptTurn()
        {
            _battleController.Turn(TurnTargetSelector.GetTurnData());
        }

        /// <summary>
        /// Clamps to 0..1 and truncates, e.g. 0.5 gives 127.5 and then 127 (7F).
        /// </summary>
        private static byte ToByte(float f)
        {
            f = Mathf.Clamp01(f);
            return (byte)(f * 255);
        }

        /// <summary>
        /// Builds a #RRGGBB string without alpha, e.g. (1, 0.5, 0) gives #FF7F00.
        /// </summary>
        private static string ToRGBHex(Color c)
        {
            return $"#{ToByte(c.r):X2}{ToByte(c.g):X2}{ToByte(c.b):X2}";
        }

        private void OnUpdateState(BattleStateResponse battleState)
        {
            // A higher round clears the chosen targets and resets the limits; a repeated state for
            // the same round keeps them.
            if (battleState.round > _currentRound)
            {
                TurnTargetSelector.Clear();
            }
            TurnTargetSelector.Show(false);
            CompletePanel.gameObject.SetActive(false);
            // The capitulate button is hidden only when the battle type is 12.
            CapitulateButton.gameObject.SetActive(battleState.type != 12);
            BlockingOverlay.gameObject.SetActive(false);
            _currentRound = battleState.round;
            _roundTime = battleState.timer;

            // The result text starts as the first message and switches to the second if the local
            // player's id is among the deads.
            if (battleState.cmd == "battle_end")
            {
                CompleteMessage.text = "Победа!";
                CompletePanel.SetActive(true);
                foreach (var dead in battleState.deads)
                {
                    if (dead.id == _localPlayer.PlayerData.Uid)
                    {
                        CompleteMessage.text = "Поражение!";
                        break;
                    }
                }
            }

            // Only the entry whose id matches the local player updates slot 0; the other entries
            // in unbs are ignored here.
            foreach (var unb in battleState.unbs)
            {
                if (unb.id == _localPlayer.PlayerData.Uid)
                {
                    UpdateStats(0, unb);
                }
            }

            var log = string.Empty;

            // Each entry is read as [round, message], so every entry needs at least two items.
            foreach (string[] logEntry in battleState.log)
            {
                string round = logEntry[0];
                string message = logEntry[1];

                // Collects distinct names from <color=name> tags, e.g. a message with two red tags
                // and one blue tag yields red and blue.
                var matches = System.Text.RegularExpressions.Regex.Matches(message, @"<color=(\w+)>");
                var uniqueColors = new System.Collections.Generic.List<string>();
                for (int i = 0; i < matches.Count; i++)
                {
                    var match = matches[i];
                    if (match.Groups.Count > 1)
                    {
                        var colorName = match.Groups[1].Value;
                        if (!string.IsNullOrWhiteSpace(colorName) && !uniqueColors.Contains(colorName))
                        {
                            uniqueColors.Add(colorName);
                        }
                    }
                }

                // Names that Unity's parser knows are swapped for hex, e.g. red becomes #FF0000;
                // string.Replace changes every occurrence of the name in the message, and unknown
                // names stay as written.
                foreach (var colorName in uniqueColors)
                {
                    if (ColorUtility.TryParseHtmlString(colorName, out var parsedColor))
                    {
                        var hex = ToRGBHex(parsedColor);
                        message = message.Replace(colorName, hex);
                    }
                }

                // Entries are separated by a blank line, and the same text goes to both the live
                // log and the result panel.
                log += round + " " + message + "\n\n";
            }

            LogText.text = log;
            CompleteLog.text = log;

            // Scrolling waits until the end of the frame so that the new text is laid out first.
            _asyncProvider.StartAsync(RefreshLogTransform());
        }

        private void ShowPlayerStats(int player, bool show)
        {
            PlayerStatsPanel[player].SetActive(show);
        }

        /// <summary>
        /// Fills one stats slot and makes it visible, then rebuilds the text that the info popup
        /// shows for that slot.
        /// </summary>
        private void UpdateStats(int player, BattleStateResponse.Player playerInfo)
        {
            ShowPlayerStats(player, true);
            Username[player].text = playerInfo.nk;
            // Each bar is the value over its maximum, e.g. hp 50 of mhp 200 gives 0.25.
            Health[player].fillAmount = 1.0f / playerInfo.mhp * playerInfo.hp;
            Mana[player].fillAmount = 1.0f / playerInfo.mmp * playerInfo.mp;

            // Each injury level picks the color for the matching body part; levels past the end of
            // the table use its last color, e.g. with 4 colors level 6 uses index 3.
            for (var i = 0; i < playerInfo.inj.Length; i++)
            {
                var stateIndex = playerInfo.inj[i];
                stateIndex = stateIndex < InjStateColors.Length ? stateIndex : InjStateColors.Length - 1;
                BodyParts[player].Parts[i].color = InjStateColors[stateIndex];
            }

            HealthLabel[player].text = playerInfo.hp.ToString();
            ManaLabel[player].text = playerInfo.mp.ToString();

            var url = playerInfo.pic;
            if(!url.Contains("https://"))
            {
                url = "https://game.example/" + playerInfo.pic;
            }

            SetImage(url, Picture[player]);
            SetImage("https://static.example/upload/" + playerInfo.lpc, LHandPic[player]);
            SetImage("https://static.example/upload/" + playerInfo.rpc, RHandPic[player]);

            // Rebuilt from scratch on each call, so the popup shows the latest values.
            _playerInfo[player] = string.Empty;
            _playerInfo[player] += "<color=white><b>" + playerInfo.nk + "</b></color>" + "\n\n";
            _playerInfo[player] += $"Race: {playerInfo.rc}\n";
            _playerInfo[player] += $"Level: {playerInfo.lvl}\n";
            _playerInfo[player] += $"Health: {playerInfo.hp}\n";
            _playerInfo[player] += $"Max health: {playerInfo.mhp}\n";
            _playerInfo[player] += $"Mana: {playerInfo.mp}\n";
            _playerInfo[player] += $"Max mana: {playerInfo.mmp}\n";
            _playerInfo[player] += $"Luck: {playerInfo.lck}\n";
            _playerInfo[player] += $"Astral: {playerInfo.astral}\n";
        }

        /// <summary>
        /// Fetches the bytes by URL and decodes them through the GIF provider; the texture is
        /// assigned in the innermost callback, so the image keeps its old texture until that
        /// callback runs.
        /// </summary>
        private void SetImage(string url, RawImage image)
        {
            _resourceProvider.GetResource(url, (bytes) =>
            {
                _gifProvider.BuildGif(bytes, (texture) =>
                {
                    image.texture = texture;
                });
            });
        }

        /// <summary>
        /// A normalized position of zero is the bottom-left corner, so both logs end up showing
        /// their last entries.
        /// </summary>
        private IEnumerator RefreshLogTransform()
        {
            yield return new WaitForEndOfFrame();
            LogScrollRect.normalizedPosition = Vector2.zero;
            CompleteLogScrollRect.normalizedPosition = Vector2.zero;
        }
    
        /// <summary>
        /// Serializable so the Inspector can hold one array of body part images per player;
        /// Parts[i] is colored from inj[i].
        /// </summary>
        [Serializable]
        public class PlayerBodyPartsConfig
        {
            public Image[] Parts;
        }

        /// <summary>
        /// Tests the current mouse position against the rect in screen space, with no camera
        /// passed.
        /// </summary>
        private bool CheckClickInside(RectTransform rectTransform)
        {
            return RectTransformUtility.RectangleContainsScreenPoint(rectTransform, Input.mousePosition);
        }

        public void Show(bool show)
        {
            gameObject.SetActive(show);
        }

        private void Update()
        {
            // A left press outside either popup closes that popup; a press inside leaves it open.
            if (Input.GetMouseButtonDown(0))
            {
                if(!CheckClickInside(TurnTargetSelector.RectTransform))
                {
                    TurnTargetSelector.Show(false);
                }
                if (!CheckClickInside(TacticSelectorPanel))
                {
                    TacticSelectorPanel.gameObject.SetActive(false);
                }
            }

            // Runs at most once a second: the label shows the current timer, then the timer drops
            // by one until the next state update resets it.
            if (Time.time - _roundInfoUpdateTime >= 1.0f)
            {
                _roundInfoUpdateTime = Time.time;
                RoundInfo.text = $"Раунд: {_currentRound} Время: {_roundTime}";
                _roundTime--;
            }
        }
    }
}
