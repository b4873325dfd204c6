/*
 * Carries battle traffic between the UI and the server session. The constructor subscribes to
 * session messages and to the magic and ability panels, whose select events store pending cast
 * callbacks that later player, cell or obstacle clicks feed instead of the normal action. Turn,
 * Move and Capitulate send requests tagged with the battle id taken from the last battle state
 * message. Each incoming battle state message moves the app FSM into the battle state if needed,
 * refreshes that id and clears selection and pending casts before raising UpdateState.
 */
using NorsaVio.Base.AppFSM;
using NorsaVio.Launcher;
using NorsaVio.Network;
using NorsaVio.Network.Requests;
using NorsaVio.Network.Responses;
using NorsaVio.UI;
using NorsaVio.UI.Battle;
using System;
using UnityEngine;
using Zenject;

namespace NorsaVio.Battle
{
    public class BattleController
    {
        public event Action<BattleStateResponse> UpdateState;
        public event Action<bool> TurnSent;
        public event Action<BattleStateResponse.Player> PlayerSelected;

        private SessionController _sessionController;
        [Inject]
        private readonly ApplicationFSM _applicationFsm;
        [Inject]
        private readonly BattleState _battleState;
        private string _selectedPlayerId;
        private string _bid;

        /// <summary>
        /// Pending cast callbacks: when one is set, the next matching target click goes to it. Both
        /// are cleared by any battle state message or any "cast" reply.
        /// </summary>
        private Action<string> _castToEnemy;
        private Action<Vector2Int> _castToCell;

        public BattleController(SessionController sessionController, MagicPanel magicPanel, AbilsPanel abilsPanel)
        {
            _sessionController = sessionController;
            sessionController.MessageReceived += OnMessageReceived;

            magicPanel.SelectCellToCast += OnSelectTargetCell;
            magicPanel.SelectEnemyToCast += OnSelectTargetEnemy;
            abilsPanel.SelectCellToCast += OnSelectTargetCell;
            abilsPanel.SelectEnemyToCast += OnSelectTargetEnemy;

        }

        /// <summary>
        /// Replaces any earlier pending enemy cast, so only the most recent panel selection is
        /// kept.
        /// </summary>
        private void OnSelectTargetEnemy(Action<string> cast) => _castToEnemy = cast;


        private void OnSelectTargetCell(Action<Vector2Int> cast) => _castToCell = cast;

        public void SelectPlayer(BattleStateResponse.Player player)
        {
            _selectedPlayerId = player.id;

            // The id is stored even when a cast consumes the click, so a later Turn also targets
            // this player.
            _castToEnemy?.Invoke(player.id);

            PlayerSelected?.Invoke(player);
        }

        public void Turn(TurnData data)
        {
            // Enemy is null if no player was picked since the last state update, and bid is null
            // before the first battle message.
            var request = new TurnRequest { enemy = _selectedPlayerId, bid = _bid };
            BuildTurnRequest(request, "at", 0, data.LeftHit);
            BuildTurnRequest(request, "at", 1, data.RightHit);
            BuildTurnRequest(request, "bl", 0, data.LeftBlock);
            BuildTurnRequest(request, "bl", 1, data.RightBlock);

            _sessionController.SendMsg(request);
        }


        public void Capitulate()
        {
            var request = new CapitulateRequest { bid = _bid };

            _sessionController.SendMsg(request);
        }

        /// <summary>
        /// Reads indices 0 to 4, so each array needs at least five entries. Each true index i
        /// writes the digit i+1 into the field named action, side and a counter that alternates 0,
        /// 1, 0. Example: "at", side 0, true at 1 and 3 gives at00 = "2" and at01 = "4". A third
        /// true entry would overwrite at00.
        /// </summary>
        private void BuildTurnRequest(TurnRequest request, string action, int side, bool[] data)
        {
            var cellCounter = 0;

            for (int i = 0; i < 5; i++)
                if (data[i] == true)
                {
                    var block = "";
                    switch (i)
                    {
                        case 0: block = "1"; break;
                        case 1: block = "2"; break;
                        case 2: block = "3"; break;
                        case 3: block = "4"; break;
                        case 4: block = "5"; break;
                    }

                    request.GetType()
                        .GetField(string.Format("{0}{1}{2}", action, side, cellCounter.ToString()))
                        .SetValue(request, block);

                    if (cellCounter == 0)
                        cellCounter++;
                    else
                        cellCounter = 0;
                }
        }

        public void Move(Vector2Int point)
        {
            // A pending cell cast takes the click and no move is sent. The callback stays set
            // until a "cast" reply or a new battle state arrives.
            if (_castToCell != null)
            {
                _castToCell(point);

                return;
            }

            var request = new MoveRequest
            {
                bid = _bid,
                x = point.x.ToString(),
                y = point.y.ToString()
            };

            _sessionController.SendMsg(request);
        }

        public void ObstacleClicked(Vector2Int point) => _castToCell?.Invoke(point);

        private void OnMessageReceived(string message)
        {
            if (AppConfig.Config.DisableBattle) return;

            var response = APIResponse.GetResponseObject(message);

            // status_battle counts only when it reports success. The other commands count
            // regardless.
            if (response.cmd == "battle_init" || response.cmd == "battle_event" || response.cmd == "battle_end" || response.cmd == "battle_update" || (response.a == "status_battle" && response.Success))
            {
                if (_applicationFsm.CurrentState != _battleState)
                {
                    _applicationFsm.ChangeState(_battleState);
                }
                var battle = APIResponse.GetResponseOfType<BattleStateResponse>(message);
                _bid = battle.bid;
                // A new battle state makes the old target and pending casts stale.
                _selectedPlayerId = null;
                _castToCell = null;
                _castToEnemy = null;
                UpdateState?.Invoke(battle);
            }

            if (response.a == "move" || response.a == "turn") TurnSent?.Invoke(response.Success);

            // Pending casts are dropped whether or not the cast succeeded.
            if (response.a == "cast")
            {
                _castToCell = null;
                _castToEnemy = null;
            }
        }
    }
}
