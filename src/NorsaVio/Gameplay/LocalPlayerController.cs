/*
 * Connects the local character to the server session. SetTarget moves the character and sends a
 * PlayerAction. Arriving at a target sends an item request or a craft request, and the server's
 * craft replies switch IsCrafting on and off. The _wait flag blocks new targets until the next
 * arrival, and _isStarting blocks further arrival requests until start_craft is answered.
 * SetCharacter must be called before methods that use the character without checking it, such as
 * SetMoveMode and SetMaxRunTime.
 */
using System;
using NorsaVio.Environment.Map;
using NorsaVio.Gameplay.Local.Player;
using NorsaVio.Helpers;
using NorsaVio.Network;
using NorsaVio.Network.Requests;
using NorsaVio.Network.Requests.UserMessages;
using NorsaVio.Network.Responses;
using NorsaVio.UI.MessageDialog;
using UnityEngine;
using Zenject;
using Debug = UnityEngine.Debug;

namespace NorsaVio.Gameplay
{
    public class LocalPlayerController
    {
        [Inject]
        private readonly MessagePanel.Factory _messageFactory;
        [Inject]
        private readonly TargetPointer _targetPointer;

        public event Action CharacterControllerInstalled;
        public event Action MaxRunReached;
        /// <summary>
        /// These are public delegate fields rather than events, so outside code can also assign or
        /// invoke them.
        /// </summary>
        public Action<Vector3> TakeItem;
        /// <summary>
        /// Called with the last craft target, 0 and true when a craft finishes.
        /// </summary>
        public Action<Vector3, int, bool> MiningStateUpdated;
        public event Action<bool, float> CraftStateChanged;

        public CharController CharacterController { get; private set; }
        public int Map { get; private set; }
        public TargetAction CurrentAction => CharacterController.CurrentAction;

        public bool IsCrafting
        {
            get => _isCrafting;
            // The setter always raises CraftStateChanged, passing the duration from the last
            // start_craft reply.
            set
            {
                _isCrafting = value;
                CraftStateChanged?.Invoke(_isCrafting, _craftTm);
            }
        }

        private SessionController _sessionController;
        private PlayerData _playerData;
        private PlayerSpawnData _playerSpawnData;
        private CraftData _craftData;
        private bool _isCrafting;
        private bool _isStarting;
        private bool _wait;
        private Vector3 _currentCraftTarget;
        private float _craftTm;

        public PlayerData PlayerData
        {
            get => _playerData;
            set => _playerData = value;
        }

        public PlayerSpawnData PlayerSpawnData
        {
            get => _playerSpawnData;
            set => _playerSpawnData = value;
        }

        public CraftData CraftData
        {
            get => _craftData;
            set => _craftData = value;
        }

        public Vector3 Position
        {
            // Without a character, these getters return neutral defaults instead of failing.
            get
            {
                if (!CharacterController)
                {
                    return Vector3.zero;
                }
            
                return CharacterController.transform.position;
            }
        }
    
        public Vector3 Forward
        {
            get
            {
                if (!CharacterController)
                {
                    return Vector3.forward;
                }
            
                return CharacterController.transform.forward;
            }
        }

        public Quaternion Rotation
        {
            get
            {
                if (!CharacterController)
                {
                    return Quaternion.identity;
                }

                return CharacterController.transform.rotation;
            }
        }

        public LocalPlayerController(SessionController sessionController)
        {
            _sessionController = sessionController;
            _sessionController.MessageReceived += OnMessageReceived;
        }

        private void StartCraft(string type)
        {
            IsCrafting = true;
        }

        /// <summary>
        /// IsCrafting is cleared first because SetTarget ignores calls while crafting. The Move to
        /// the current position then stops the character and tells the server.
        /// </summary>
        private void StopCraft(bool success)
        {
            IsCrafting = false;
            SetTarget(Position, TargetAction.Move, false);

            if (success)
            {
                MiningStateUpdated?.Invoke(_currentCraftTarget, 0, true);
            }
        }
    
        private void OnMessageReceived(string message)
        {
            var response = APIResponse.GetResponseObject(message);

            // start_craft is matched on the a field and finish_craft on the cmd field. Both checks
            // run on every message.
            if (response.a == "start_craft")
            {
                // Clearing this lets OnTargetReached send requests again, whether the start
                // succeeded or failed.
                _isStarting = false;
                LoggingManager.AddLog(LogType.Response, response.a + " " + response.Success);

                if (response.Success)
                {
                    LoggingManager.AddLog(LogType.Info, $"start_craft success");

                    var startCraftResponse = 
                        APIResponse.GetResponseOfType<StartCraftResponse>(message);
                    // The duration is stored before StartCraft, so the CraftStateChanged raised
                    // there carries it.
                    _craftTm = startCraftResponse.tm;
                    StartCraft(startCraftResponse.type);
                }
                else
                {
                    LoggingManager.AddLog(LogType.Info, "start_craft fail");
                    StopCraft(false); 
                }
            }

            if (response.cmd == "finish_craft")
            {
                LoggingManager.AddLog(LogType.Response, response.cmd);
                StopCraft(true);
            }
        }

        public void SetMap(int map)
        {
            Map = map;
            var req = new ChangeMap(){msg = new ChangeMap.Message(){map = map}};
            _sessionController.SendMsg(req);
        }

        public void SetCharacter(CharController character)
        {
            CharacterController = character;
            // These handlers route the character's arrival, collision and run-limit events back
            // into this controller.
            CharacterController.TargetReached += OnTargetReached;
            CharacterController.HitObstacle += OnCharacterHitObstacle;
            CharacterController.MaxRunReached += CharacterControllerOnMaxRunReached;
            CharacterControllerInstalled?.Invoke();
        }

        public void SetMaxRunTime()
        {
            CharacterController.SetMaxRunTime(PlayerData.MaxRunTime);
        }

        private void CharacterControllerOnMaxRunReached()
        {
            MaxRunReached?.Invoke();
        }

        /// <summary>
        /// While waiting for an arrival, collisions are ignored. Otherwise the character heads to
        /// the pushed-away point with wait on, which blocks other targets until it gets there.
        /// </summary>
        private void OnCharacterHitObstacle(Vector3 cachedPosition)
        {
            if (_wait)
                return;
            
            CharacterController.Stop();
            SetTarget(cachedPosition, TargetAction.Move, true);
            _targetPointer.Hide();
        }

        private void OnTargetReached(TargetAction action, Vector3 target)
        {
            // Any arrival clears the wait, even one that the check below then ignores.
            if (_wait)
            {
                _wait = false;   
            }

            // While a craft start is pending, arrivals send nothing, which stops duplicate craft
            // requests.
            if (_isStarting)
            {
                return;
            }
           
            if (action == TargetAction.TakeItem)
            {
                SendGetItemRequest(target);
            }
            else if (action == TargetAction.ChopTree)
            {
                // The target is kept so StopCraft can report it on success.
                _currentCraftTarget = target;
                SendCraftRequest(target);
            }
            else if (action == TargetAction.DigOre)
            {
                _currentCraftTarget = target;
                SendCraftRequest(target);
            }
        }

        private void SendGetItemRequest(Vector3 position)
        {
            var req = new GetItemRequest() { pos = new[] { position.x, position.y, position.z }, id = Map };
            _sessionController.SendMsg(req);
            TakeItem?.Invoke(position);
        }
        
        private void SendCraftRequest(Vector3 position)
        {
            var req = new StartCraftRequest() { pos = new[] { position.x, position.y, position.z }, id = Map };
            // Set before sending, and cleared only by the start_craft reply.
            _isStarting = true;
            _sessionController.SendMsg(req);
        }
        
        public void Move(Vector3 pos)
        {
            if (!CharacterController)
                return;
            CharacterController.Move(pos);
        }

        public void Stop()
        {
            // Stop does nothing while crafting, without a character, or while waiting for an
            // arrival.
            if (_isCrafting)
                return;
            
            if (!CharacterController)
                return;
            
            if (_wait)
                return;
            
            CharacterController.Stop();
            
            _targetPointer.Hide();
        }

        public void SetMoveMode(bool mode)
        {
            CharacterController.Run = mode;
        }

        public void SetTarget(Vector3 target, TargetAction action, bool wait, float overrideStoppingDist = 0)
        {
            // While crafting or waiting, calls are dropped entirely. Otherwise the new wait flag
            // takes effect before the character check.
            if (IsCrafting)
                return;
            
            if (_wait)
            {
                return;
            }

            _wait = wait;
            
            if (!CharacterController)
                return;
            
            // SetTarget is called with the callback on, so every arrival reaches OnTargetReached.
            // The override comes second because SetTarget clears it.
            CharacterController.SetTarget(target, action);
            CharacterController.OverrideStoppingDist(overrideStoppingDist);
            
            // The server gets the current position, the target, the action as an int and the map.
            var req = new PlayerAction {
                msg = new PlayerAction.Message
                {
                    coords = CharacterController.transform.position.ToStringArray(), 
                    target = target.ToStringArray(), 
                    action = (int)action, 
                    map = Map
                }
            };
            _sessionController.SendMsg(req);
            
            // The pointer marks only plain moves and is hidden for item and craft actions.
            if (action == TargetAction.Move)
            {
                _targetPointer.SetPosition(target);
            }
            else
            {
                _targetPointer.Hide();
            }
        }
    }
}
