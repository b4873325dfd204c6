#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NorsaVio.Base.AppFSM;
using NorsaVio.Environment.Map;
using NorsaVio.Environment.Map.Object;
using NorsaVio.Environment.Map.Object.Decoration;
using NorsaVio.Environment.Map.Object.Decoration.Castle;
using NorsaVio.Environment.Map.Object.Decoration.Mountain;
using NorsaVio.Environment.Map.Object.Decoration.Mountain.Provider;
using NorsaVio.Environment.Map.Object.Interactive;
using NorsaVio.Environment.Map.Object.Interactive.Chest;
using NorsaVio.Environment.Map.Object.Interactive.Herb;
using NorsaVio.Environment.Map.Object.Interactive.Mushroom;
using NorsaVio.Environment.Map.Object.Interactive.Stone;
using NorsaVio.Environment.Map.Object.Interactive.Tree;
using NorsaVio.Environment.Map.Object.Interactive.Tree.Provider;
using NorsaVio.Environment.Map.Provider;
using NorsaVio.Environment.Pools;
using NorsaVio.Environment.Weather;
using NorsaVio.Gameplay;
using NorsaVio.Gameplay.Local.Player;
using NorsaVio.Gameplay.Sailing;
using NorsaVio.Helpers;
using NorsaVio.Network;
using NorsaVio.Network.ClientNotifications;
using NorsaVio.Network.Requests;
using NorsaVio.Network.Requests.UserMessages;
using NorsaVio.Network.Responses;
using NorsaVio.Services;
using NorsaVio.Services.Authorization;
using NorsaVio.UI;
using NorsaVio.UI.MessageDialog;
using static NorsaVio.UI.MessageDialog.MessageDialogButton;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;
using Object = UnityEngine.Object;
using UIOverlay = NorsaVio.UI.UIOverlay;

#endregion

namespace NorsaVio.Base
{
    public class AppController : IInitializable, ITickable
    {
        [Serializable]
        public class AppSettings
        {
            public Vector3 SpawnPoint;
            public float ExtentTriggerDistance = 30;
            public float VisibilityDistancePlayers = 80;
            public float VisibilityDistanceObjects = 150;
            public int ExtentRange = 1;
            public float ScanRange = 10f;
            public Vector3 StartRobberyPoint = Vector3.zero;
            public Vector3 SpawnEnemyPoint = Vector3.zero;
            public Vector3 WaitingPoint = Vector3.zero;
            public NumberFormatInfo NumberFormat = new CultureInfo("en-US").NumberFormat;
        }

        private enum WorldPlace
        {
            Center,
            South,
            East,
            Southeast
        }

        private AuthRequest _authRequest;

        private readonly SessionController _sessionController;

        private readonly MapProvider _mapProvider;

        private readonly AppSettings _settings;

        private readonly IInputSource _inputManager;

        [Inject] private readonly ObjectHandlers _objectHandlers;
        [Inject] private readonly TreesHandler _treesHandler;
        [Inject] private readonly StonesHandler _stonesHandler;
        [Inject] private readonly MushroomsHandler _mushroomsHandler;
        [Inject] private readonly HerbsHandler _herbsHandler;
        [Inject] private readonly ChestsHandler _chestsHandler;
        
        [Inject] private readonly CharController.Factory _characterFactory;
        [Inject] private readonly OrbitCamera _camera;
        [Inject] private readonly WeatherManager _weatherManager;
        [Inject] private readonly NetworkPlayerController.Factory _networkPLayerFactory;

        private IAppLogger _logger;
        private LocalPlayerController _localPlayer;
        [Inject] private readonly ApplicationFSM _appFsm;
        [Inject] private readonly GameplayState _gameplayState;
        [Inject] private readonly PausedState _pausedState;
        [Inject] private readonly LoadingState _loadingState;
        [Inject] private readonly UIMagicState _magicState;
        [Inject] private readonly UIAbilsState _abilsState;
        [Inject] private readonly ProgressState _progressState;

        [Inject] private readonly MessagePanel.Factory _messageFactory;

        [Inject] private readonly EnvironmentObjectsPools _environmentObjectsPools;

        [Inject] private readonly CastlePreparation _castlePreparation;
        [Inject] private readonly PortObject _portObject;
        [Inject] private readonly AcademyObject _academyObj;
        [Inject] private readonly SailingController _sailingController;
        [Inject] private readonly CraftProgressPanel _craftProgressVisualizer;
        private const int MapTileLayer = 8;

        private readonly Dictionary<int, ObjectInteractive> _spawnedObjects =
            new Dictionary<int, ObjectInteractive>();

        private readonly List<int> _scannedItems = new List<int>();
        
        [Inject] private readonly ActionSelector _actionSelector;
        [Inject] private readonly ProgressVisualizerPanel _progressVisualizer;
        private float _spawnTime;
        private UIOverlay _uiOverlay;
        private bool _autoMove;

        private int _lastCollectedItemId = -1;

        private readonly Dictionary<string, NetworkPlayerController> _networkPlayers =
            new Dictionary<string, NetworkPlayerController>();

        [Inject] private readonly IMapNavigationProvider _mapNavigation;

        private readonly List<Mountain> _mountains = new List<Mountain>();

        [Inject] private readonly LoginPanel _loginPanel;

        private WorldPlace _currentWorldPlace = WorldPlace.Center;

        private bool _mapInitialized;

        private const float ItemTakeDelay = 0.7f;

        [Inject] private readonly PopupMessageService _messageService;
        [Inject] private readonly ErrorHandler _errorHandler;

        [Inject] private readonly MapPanel _mapPanel;

        [Inject] private readonly Authorization _authorization;

        private ScanResponse _scanResult;

        [Inject] private readonly CraftProgressPanel _craftProgressPanel;

        [Inject] private readonly AsyncProvider _asyncProvider;

        private Vector3 _lastExtentPoint;

        [Inject] private readonly MountainsProvider _mapObjectsData;

        [Inject] private ConnectionErrorState _connectionErrorState;
        private CharController _npc;

        private bool _robberyAttempt = false;

        public AppController(
            SessionController sessionController,
            MapProvider mapProvider,
            AppSettings settings,
            IInputSource inputManager,
            LocalPlayerController player,
            IAppLogger logger,
            NetworkPlayerController.Factory networkPLayerFactory)
        {
            _logger = logger;
            _sessionController = sessionController;
            _mapProvider = mapProvider;
            _settings = settings;
            _inputManager = inputManager;
            _localPlayer = player;
            _networkPLayerFactory = networkPLayerFactory;

            _inputManager.ActionTap += InputManagerOnActionTap;
            _inputManager.EscapePressed += OnEscapePressed;

            _localPlayer.TakeItem += OnPlayerTakeItem;
            _localPlayer.MiningStateUpdated += OnChopTree;
            _localPlayer.CraftStateChanged += LocalPlayerOnCraftStateChanged;
        }

        private float _pingSendTs;
        private float _pingResponseTs;
        private float _countPing = 0f;
        

        private void LocalPlayerOnCraftStateChanged(bool state, float craftTm)
        {
            if (state)
            {
                _craftProgressPanel.SetTimer(craftTm);
                _craftProgressVisualizer.Show(true);
                _uiOverlay.ShowScanButton(false);
            }
            else
            {
                _craftProgressVisualizer.Show(false);
                _uiOverlay.ShowScanButton(true);
            }
        }

        private void OnChopTree(Vector3 target, int level, bool done)
        {
            int itemId = ObjectInteractive.GetId(target.x, target.z);
            _sessionController.SendMsg(new CraftState()
            {
                msg = new CraftState.Message()
                {
                    itemid = itemId,
                    level = level,
                    done = done ? 1 : 0
                }
            });

            if (done)
            {
                Debug.Log("Remove chop tree");
                _treesHandler.TryRemoveObject(itemId);
                _stonesHandler.TryRemoveObject(itemId);
            }
            else
            {
                SetTreeLevel(itemId, level);
            }
        }

        private void SetTreeLevel(int id, int level)
        {
            Tree tree = _treesHandler.TryGetItemByHash(id);
            if (tree)
            {
                tree.SetLevel(level);
            }
        }

        private void OnEscapePressed()
        {
            MessagePanel message = _messageFactory.Create("Exit?",
                new MessageButtonConfig("Yes", AppQuit),
                new MessageButtonConfig("Close",
                    () => { _appFsm.ChangeState(_appFsm.PrevState); }));

            _pausedState.OnResume = () => { message.Close(); };
            _appFsm.ChangeState(_pausedState);
        }

        private void OnPlayerTakeItem(Vector3 target)
        {
            _lastCollectedItemId = ObjectInteractive.GetId(target.x, target.z);
        }

        private void AppQuit()
        {
            _sessionController.SendMsg(new LogoutRequest());
            Application.Quit();
        }

        private void EnterTown(int town)
        {
            string townStr = town != -1 ? town.ToString() : null;
            _sessionController.SendMsg(new ExitRequest() { town = townStr });
            _sessionController.SendMsg(new LogoutRequest());
            Application.Quit();
        }
        
        private void Logout()
        {
            _sessionController.SendMsg(new LogoutRequest());
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
        }

        public void ExitAct()
        {
            _sessionController.SendMsg(new ExitRequest());
            _sessionController.SendMsg(new LogoutRequest());
            Application.Quit();
        }

        private void InputManagerOnActionTap(Vector3 point)
        {
            if (Time.time - _spawnTime < 1.0f)
            {
                return;
            }
            
            if (_appFsm.CurrentState != _gameplayState)
            {
                return;
            }

            StopAutoMove();

            RaycastHit[] hits = Physics.RaycastAll(_camera.ScreenPointToRay(point));
            
            if (!_npc)
            {
                foreach (RaycastHit hit in hits)
                {
                    if (hit.transform.GetComponent<CastleGate>())
                    {
                        MessagePanel message = _messageFactory.Create("Портал в 90-е (в эру модемов и BBC)",
                            new MessageButtonConfig("Вернуться", () =>
                            {
                                EnterTown(-1);
                            }),
                            new MessageButtonConfig("Выход", () =>
                            {
                                ExitAct();
                            }),
                            new MessageButtonConfig("Отмена",
                                () => { _appFsm.ChangeState(_appFsm.PrevState); }));

                        _pausedState.OnResume = () => { message.Close(); };
                        _appFsm.ChangeState(_pausedState);
                        return;
                    }
                }
            }

            foreach (RaycastHit hit in hits)
            {
                ObjectActivator activator =
                    hit.transform.GetComponent<ObjectActivator>();
                if (activator != null)
                {
                    activator.Activate();
                    return;
                }
            }

            foreach (RaycastHit hit in hits)
            {
                ObjectInteractive item = hit.transform.GetComponent<ObjectInteractive>();
                
                if (item is Mushroom)
                {
                    _localPlayer.SetTarget(hit.transform.position, TargetAction.TakeItem, false);
                    return;
                }
                if (item is Herb)
                {
                    _localPlayer.SetTarget(hit.transform.position, TargetAction.TakeItem, false);
                    return;
                }
                
                if (item is Chest)
                {
                    _localPlayer.SetTarget(hit.transform.position, TargetAction.TakeItem, false);
                    return;
                }

                if (item is Tree tree && tree.Active)
                {
                    _localPlayer.SetTarget(hit.transform.position, TargetAction.ChopTree, false);
                    return;
                }
                
                if (item is Stone stone && stone.Active)
                {
                    float stoppingDist = stone.GetStoppingDist();
                    _localPlayer.SetTarget(hit.transform.position, TargetAction.DigOre, false, stoppingDist);
                    return;
                }
            }

            foreach (RaycastHit hit in hits)
            {
                var otherCharacter = hit.transform.GetComponent<CharController>();
                if (otherCharacter)
                {
                    if (otherCharacter.Uid != _localPlayer.PlayerData.Uid)
                    {
                        if (Vector3.Distance(_localPlayer.Position, otherCharacter.transform.position) < 10)
                        {
                            _actionSelector.ShowPlayerActions(_networkPlayers[otherCharacter.Uid]);
                        }
                    }

                    return;
                }
            }

            foreach (RaycastHit r in hits)
            {
                Tile tile = r.transform.GetComponentInParent<Tile>();
                if (tile && tile.Walkable)
                {
                    _localPlayer.SetTarget(r.point, TargetAction.Move, false);
                    return;
                }
            }
        }

        public void Initialize()
        {
            _sessionController.Connected += SessionControllerOnConnected;
            _sessionController.MessageReceived += SessionControllerOnMessageReceived;
            _sessionController.ConnectionError += ShowConnectionLostMessage;
            _sessionController.Connect();
            _pingSendTs = Time.time;
            _pingResponseTs = Time.time;

            _appFsm.StateChanged += OnAppStateChanged;
            _appFsm.ChangeState(_loadingState);

            _actionSelector.AttackPlayer += ActionSelectorOnAttackPlayer;

            _progressVisualizer.ScanCompleted += OnScanCompleted;

            _sailingController.SpawnShip(1, new Vector3(-490, 0, -395), 90);
            _sailingController.SpawnShip(2, new Vector3(-493, 0, -447), 90);
            
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }

        private void OnScanCompleted()
        {
            if (_scanResult == null)
            {
                return;
            }

            foreach ((float x, float z, string _) in _scanResult.Items())
            {
                int hash = ObjectInteractive.GetId(x, z);
                if (!_scannedItems.Contains(hash))
                {
                    _scannedItems.Add(hash);
                }

                if (!_treesHandler.TryActivateItem(hash))
                {
                    _stonesHandler.TryActivateItem(hash);
                }
            }

            _scanResult = null;
        }

        private void ActionSelectorOnAttackPlayer(string id)
        {
            AttackRequest attackRequest = new AttackRequest() { tid = id };
            _sessionController.SendMsg(attackRequest);
        }

        private void OnAppStateChanged(IAppState newState)
        {
            if (newState == _magicState || newState == _abilsState)
            {
                _sessionController.SendMsg(new MagicRequest());
            }
        }

        [Inject]
        private void SetupUI(UIOverlay uiOverlay, MapPanel mapPanel)
        {
            _uiOverlay = uiOverlay;

            uiOverlay.MoveModeSwitch.StateChanged += state =>
            {
                _localPlayer.SetMoveMode(state);
                MoveMode request = new MoveMode() { msg = new MoveMode.Message() { mode = state ? 1 : 0 } };
                _sessionController.SendMsg(request);
            };
            
            mapPanel.Teleported += (Vector2Int point) =>
            {
                _appFsm.ChangeState(_gameplayState);
                _localPlayer.Move(_mapProvider.Transformation.ChunkToWorldPos(point));
            };

            mapPanel.TeleportedTo += (Vector2 point) =>
            {
                _localPlayer.Move(new Vector3(point.x, 0, point.y));
            };

            uiOverlay.AutoMove += SwitchAutoMove;

            uiOverlay.StartScan += () =>
            {
                ScanRequest request =
                    new ScanRequest() { pos = new[] { _localPlayer.Position.x, _localPlayer.Position.y, _localPlayer.Position.z }, dir = _localPlayer.Rotation.eulerAngles.y, id = _localPlayer.Map};
                _sessionController.SendMsg(request);
            };
        }

        private void SwitchAutoMove()
        {
            _autoMove = !_autoMove;
        }

        public void StopAutoMove()
        {
            _autoMove = false;
        }

        private void SessionControllerOnConnected()
        {
            _loginPanel.LoginInit += OnLogin;
        }

        private void OnLogin(string login, string password, string code)
        {
            string platform = "unk";
#if UNITY_WEBGL && !UNITY_EDITOR
            platform = "web";
#endif
#if PLATFORM_ANDROID && !UNITY_EDITOR
            platform = "android";
#endif
#if PLATFORM_IOS && !UNITY_EDITOR
            platform = "ios"; 
#endif
#if UNITY_EDITOR
            platform = "windows";
#endif
#if UNITY_STANDALONE_WIN && !UNITY_EDITOR
            platform = "windows"; 
#endif
#if UNITY_STANDALONE_OSX  && !UNITY_EDITOR
            platform = "macos"; 
#endif
#if UNITY_STANDALONE_LINUX && !UNITY_EDITOR
            platform = "linux";
#endif
            
            _authRequest = new AuthRequest()
            {
                login = login,
                pwd = password,
                digpwd = code,
                client = platform,
                version = Application.version
            };
            _sessionController.SendMsg(_authRequest);
        }

        private void SetMap(int map)
        {
            if (map == 0)
            {
                Vector3 top = _localPlayer.Position;
                if (_localPlayer.Map == 1)
                {
                    top.z = -2450;
                }

                if (_localPlayer.Map == 2)
                {
                    top.x = 2450;
                }

                _mapProvider.ChangeMap(0);
                _localPlayer.Move(top);

                _currentWorldPlace = WorldPlace.Center;

                _uiOverlay.SetCompassLabel(_mapProvider.GetMapName(0));

                _castlePreparation.Castle.Show(true);
                _portObject.Show(true);
                _academyObj.Show(true);
                
                _sailingController.ShowShips(true);

                _localPlayer.SetMap(0);
                _mapPanel.ChangeMap(0);
            }

            if (map == 1)
            {
                Vector3 south = _localPlayer.Position;
                if (_localPlayer.Map == 0)
                {
                    south.z = 2450;
                }

                if (_localPlayer.Map == 3)
                {
                    south.x = 2450;
                }

                _mapProvider.ChangeMap(1);
                _localPlayer.Move(south);

                _currentWorldPlace = WorldPlace.South;

                _uiOverlay.SetCompassLabel(_mapProvider.GetMapName(1));

                _castlePreparation.Castle.Show(false);
                _portObject.Show(false);
                _academyObj.Show(false);
                
                _sailingController.ShowShips(false);

                _localPlayer.SetMap(1);
                _mapPanel.ChangeMap(1);
            }

            if (map == 2)
            {
                Vector3 east = _localPlayer.Position;
                if (_localPlayer.Map == 0)
                {
                    east.x = -2450;
                }

                if (_localPlayer.Map == 3)
                {
                    east.z = -2450;
                }

                _mapProvider.ChangeMap(2);
                _localPlayer.Move(east);

                _currentWorldPlace = WorldPlace.East;
                _uiOverlay.SetCompassLabel(_mapProvider.GetMapName(2));

                _castlePreparation.Castle.Show(false);
                _portObject.Show(false);
                _academyObj.Show(false);
                
                _sailingController.ShowShips(false);

                _localPlayer.SetMap(2);
                _mapPanel.ChangeMap(2);
            }

            if (map == 3)
            {
                Vector3 se = _localPlayer.Position;
                if (_localPlayer.Map == 1)
                {
                    se.x = -2450;
                }

                if (_localPlayer.Map == 2)
                {
                    se.z = 2450;
                }

                _mapProvider.ChangeMap(3);
                _localPlayer.Move(se);

                _currentWorldPlace = WorldPlace.Southeast;

                _uiOverlay.SetCompassLabel(_mapProvider.GetMapName(3));
                _castlePreparation.Castle.Show(false);
                _portObject.Show(false);
                _academyObj.Show(false);
                
                _sailingController.ShowShips(false);

                _localPlayer.SetMap(3);
                _mapPanel.ChangeMap(3);
            }
        }

        private void CheckWorldPlace()
        {
            if (_localPlayer.Position.z < -2480 && _currentWorldPlace == WorldPlace.Center)
            {
                SetMap(1);
            }
            else if (_localPlayer.Position.z > 2480 && _currentWorldPlace == WorldPlace.South)
            {
                SetMap(0);
            }
            else if (_localPlayer.Position.x > 2480 && _currentWorldPlace == WorldPlace.Center)
            {
                SetMap(2);
            }
            else if (_localPlayer.Position.x < -2480 && _currentWorldPlace == WorldPlace.East)
            {
                SetMap(0);
            }
            else if (_localPlayer.Position.z < -2480 && _currentWorldPlace == WorldPlace.East)
            {
                SetMap(3);
            }
            else if (_localPlayer.Position.z > 2480 && _currentWorldPlace == WorldPlace.Southeast)
            {
                SetMap(2);
            }
            else if (_localPlayer.Position.x > 2480 && _currentWorldPlace == WorldPlace.South)
            {
                SetMap(3);
            }
            else if (_localPlayer.Position.x < -2480 && _currentWorldPlace == WorldPlace.Southeast)
            {
                SetMap(1);
            }

            Tile topTile = RaycastHelper.GetTopTile(_localPlayer.Position);
            if (topTile != null && topTile.TileType == TileType.Castle)
            {
                _mapPanel.ChangeMap(4);
                return;
            }

            if (!_appFsm.EqualsState(_loadingState))
            {
                _mapPanel.ChangeMap(_localPlayer.Map);
            }
        }

        private void RequestMap(Vector3 center)
        {
            if (!_mapInitialized)
            {
                _mapInitialized = true;
                SetMap(_localPlayer.PlayerSpawnData.MapId);
                if (_localPlayer.Map == 3)
                {
                    UpdateMapObjects();
                }
            }

            ClearMap();

            Vector2Int centerTilePos = _mapProvider.Transformation.WorldToTilePos(center);
            _mapProvider.UpdateArea(centerTilePos);

            Vector2Int centerChunk = _mapProvider.Transformation.WorldToChunkPos(center);
            for (int x = -_settings.ExtentRange; x < _settings.ExtentRange + 1; x++)
            {
                for (int z = -_settings.ExtentRange; z < _settings.ExtentRange + 1; z++)
                {
                    Vector2Int currentChunk = new Vector2Int(centerChunk.x + x, centerChunk.y + z);
                    Vector3 current = _mapProvider.Transformation.ChunkToWorldPos(currentChunk);
                    var request = new MapRequest()
                        {id = _localPlayer.Map, pos = new[] {current.x, 0, current.z}};
                    _sessionController.SendMsg(request);
                }
            }
        }

        private void ClearMap()
        {
            foreach (KeyValuePair<int, ObjectInteractive> kvp in _spawnedObjects)
            {
                Object.Destroy(kvp.Value.gameObject);
            }

            _spawnedObjects.Clear();
        }

        private void SessionControllerOnMessageReceived(string message)
        {
            APIResponse responseObject = APIResponse.GetResponseObject(message);
            if (responseObject.Success && !string.IsNullOrEmpty(responseObject.txt))
            {
                _messageService.ShowMessage(responseObject.txt);
            }

            _authorization.Process(responseObject, message, _authRequest);

            if (responseObject.a == "room" && responseObject.Success)
            {
                RequestMap(_settings.SpawnPoint);
                _lastExtentPoint = _settings.SpawnPoint;

                CharController mainPlayerCharacter = null;
                if (_localPlayer.PlayerData.Uid == "19")
                {
                    mainPlayerCharacter = _characterFactory.Create(99, _localPlayer.PlayerData.AccLvl,
                        _localPlayer.PlayerData.Male);
                }
                else
                {
                    mainPlayerCharacter = _characterFactory.Create(_localPlayer.PlayerData.Race,
                        _localPlayer.PlayerData.AccLvl, _localPlayer.PlayerData.Male);
                }

                mainPlayerCharacter.Init();
                mainPlayerCharacter.SetData("Player", _localPlayer.PlayerData.Uid, false);
                _localPlayer.SetCharacter(mainPlayerCharacter);

                _localPlayer.Move(_localPlayer.PlayerSpawnData.Position);
                _localPlayer.SetMaxRunTime();

                _asyncProvider.StartAsync(RestoreCraftState());
                _localPlayer.MaxRunReached += LocalPlayerOnMaxRunReached;

                var listShould = new ShouldRequestList();
                _sessionController.SendMsg(listShould);

                var list = new ListRequest();
                _sessionController.SendMsg(list);

                if (_localPlayer.PlayerData.AccLvl >= 8)
                {
                    _mapPanel.AllowTeleport(true);
                }

                if (_localPlayer.PlayerData.AccLvl >= 8)
                {
                    _uiOverlay.AllowHeal(true);
                }

                if (_localPlayer.PlayerData.AccLvl >= 8)
                {
                    _uiOverlay.AllowBuildInfo(true);
                }

                if (_localPlayer.PlayerData.AccLvl >= 8)
                {
                    _mapPanel.AllowTeleportTo(true);
                }

                _spawnTime = Time.time;
            }

            if (responseObject.a == "get")
            {
                if (responseObject.Success)
                {
                    if (_lastCollectedItemId != -1)
                    {
                        ItemColleted itemCollectedResponse = new ItemColleted()
                            { msg = new ItemColleted.Message() { itemid = _lastCollectedItemId } };
                        _sessionController.SendMsg(itemCollectedResponse);

                        RemoveItem(_lastCollectedItemId, ItemTakeDelay);
                    }
                }

                _lastCollectedItemId = -1;
            }

            _objectHandlers.Process(responseObject, message);
            if (responseObject.a == "scan" && responseObject.Success)
            {
                _scanResult = message.GetResponseOfType<ScanResponse>();
                _appFsm.ChangeState(_progressState);
                _progressVisualizer.StartProgress("ИДЕТ\nПОИСК", _scanResult.tm);
            }


            if (responseObject.cmd == "list")
            {
                var listResponse = message.GetResponseOfType<ListResponse>();
                List<string> users = new List<string>();
                foreach ((string uid, string login, int _, int race, int level, int gender, _) in listResponse
                             .Users())
                {
                    users.Add(uid);

                    if (!_networkPlayers.ContainsKey(uid) && uid != _localPlayer.PlayerData.Uid)
                    {
                        NetworkPlayerController player = null;
                        if (uid == "19")
                        {
                            player = _networkPLayerFactory.Create(uid, 99, level, gender == 0);
                        }
                        else
                        {
                            player = _networkPLayerFactory.Create(uid, race, level, gender == 0);
                        }
                        
                        player.IsWaiting = true;
                        player.Move(_settings.WaitingPoint);
                        player.SetData(login, uid);

                        _networkPlayers.Add(uid, player);
                    }
                }

                List<string> playersToDestroy = _networkPlayers.Where(p => !users.Contains(p.Key)).Select(p => p.Key).ToList();
                foreach (string uid in playersToDestroy)
                {
                    _networkPlayers[uid].Dispose();
                    _networkPlayers.Remove(uid);
                }
            }

            if (responseObject.a == "ping" && responseObject.Success)
            {
                _pingResponseTs = Time.time;
                _countPing = 0f;
            }

            if (responseObject.cmd == "msg")
            {
                if (message.GetMessageResponseType(out string messageResponseType))
                {
                    if (messageResponseType == "coll")
                    {
                        var itemColleted = message.GetResponseOfType<ItemCollectedMessage>();
                        RemoveItem(itemColleted.msg.itemid, ItemTakeDelay);
                    }

                    if (messageResponseType == "crstate")
                    {
                        var craftState = message.GetResponseOfType<CraftStateMessage>();
                        if (craftState.msg.done == 1)
                        {
                            RemoveItem(craftState.msg.itemid, 0.0f);
                        }
                        else
                        {
                            SetTreeLevel(craftState.msg.itemid, craftState.msg.level);
                        }
                    }

                    if (messageResponseType == "reqlst")
                    {
                        var list = new ListRequest();
                        _sessionController.SendMsg(list);
                    }

                    if (messageResponseType == "mmode")
                    {
                        var moveMode = message.GetResponseOfType<MoveModeMessage>();
                        if (_networkPlayers.ContainsKey(responseObject.fid))
                        {
                            _networkPlayers[responseObject.fid].SetMoveMode(moveMode.msg.mode == 1);
                        }
                    }

                    if (messageResponseType == "chmap")
                    {
                        var mapChange = message.GetResponseOfType<ChangeMapMessage>();
                        if (_networkPlayers.ContainsKey(responseObject.fid))
                        {
                            _networkPlayers[responseObject.fid].SetMap(mapChange.msg.map);
                            _logger.Log($"Network player {_networkPlayers[responseObject.fid].Uid} changed map to {mapChange.msg.map}");
                        }
                    }
                }
            }

            if (responseObject.cmd == "finish_craft" && responseObject.txt != string.Empty)
            {
                MessagePanel messagePanel = _messageFactory.Create(responseObject.txt, new MessageButtonConfig("Ok", () => { _appFsm.ChangeState(_appFsm.PrevState);}));
                _pausedState.OnResume = () => { messagePanel.Close(); };
                _appFsm.ChangeState(_pausedState);
            }
        }

        IEnumerator RestoreCraftState()
        {
            yield return new WaitForSeconds(2.0f);
            
            //check if we need to restore any work
            if (_localPlayer.CraftData.Work == "13")
            {
                _localPlayer.IsCrafting = true;
                _localPlayer.CharacterController.SetTarget(_localPlayer.PlayerSpawnData.Position,
                    TargetAction.ChopTree, false);
            }
            else if (_localPlayer.CraftData.Work == "14")
            {
                _localPlayer.IsCrafting = true;
                _localPlayer.CharacterController.SetTarget(_localPlayer.PlayerSpawnData.Position,
                    TargetAction.DigOre, false);
            }

            _craftProgressPanel.SetTimer(_localPlayer.CraftData.Tmr);
        }

        private void LocalPlayerOnMaxRunReached()
        {
            #if UNITY_WEBGL
            return;
            #endif
            
            Debug.Log("Temporary prevent fron running...");
            _uiOverlay.MoveModeSwitch.SetState(false);
            _asyncProvider.StartAsync(TempDisableRun());
        }

        IEnumerator TempDisableRun()
        {
            _uiOverlay.MoveModeSwitch.SetEnabled(false);
            yield return new WaitForSeconds(_localPlayer.PlayerData.WalkTime);
            _uiOverlay.MoveModeSwitch.SetEnabled(true);
        }

        private void RemoveItem(int hash, float delay)
        {
            ObjectInteractive item = _mushroomsHandler.TryGetItemByHash(hash);
            if (item == null)
                item = _herbsHandler.TryGetItemByHash(hash);
            
            if (item == null)
                item = _chestsHandler.TryGetItemByHash(hash);

            if (item == null)
                item = _treesHandler.TryGetItemByHash(hash);

            if (item == null)
                item = _stonesHandler.TryGetItemByHash(hash);
            
            if (item)
            {
                if (delay > 0)
                {
                    _asyncProvider.StartAsync(DelayedItemRemove(hash, delay));
                }
                else
                {
                    if (!_mushroomsHandler.TryRemoveObject(hash))
                    if (!_chestsHandler.TryRemoveObject(hash))
                    if (!_herbsHandler.TryRemoveObject(hash))
                    if (!_treesHandler.TryRemoveObject(hash))
                        _stonesHandler.TryRemoveObject(hash);
                }
            }
            else
            {
                if (!_spawnedObjects.ContainsKey(hash))
                {
                    return;
                }

                ObjectInteractive obj = _spawnedObjects[hash];
                _spawnedObjects.Remove(hash);
                if (obj)
                {
                    if (delay > 0)
                    {
                        _asyncProvider.StartAsync(DelayedItemDestroy(obj, delay));
                    }
                    else
                    {
                        obj.DisposeItem();
                    }
                }
            }
        }

        IEnumerator DelayedItemDestroy(ObjectInteractive item, float delay)
        {
            yield return new WaitForSeconds(delay);
            if (item)
            {
                item.DisposeItem();
            }
        }
        
        IEnumerator DelayedItemRemove(int hash, float delay)
        {
            yield return new WaitForSeconds(delay);
            if (!_mushroomsHandler.TryRemoveObject(hash))
                if (!_chestsHandler.TryRemoveObject(hash))
                    if (!_herbsHandler.TryRemoveObject(hash))
                        if (!_treesHandler.TryRemoveObject(hash))
                            _stonesHandler.TryRemoveObject(hash);
        }

        private void UpdatePlayer(LocalPlayerController player)
        {
            CheckWorldPlace();

            TrySwitchVisibilityPlayers();

            if (Vector3.Distance(player.Position, _lastExtentPoint) > _settings.ExtentTriggerDistance)
            {
                _lastExtentPoint = player.Position;
                RequestMap(player.Position);
                if (_localPlayer.Map == 3)
                {
                    UpdateMapObjects();
                }
            }

            TrySwitchVisibilityObjects();
        }

        private void TrySwitchVisibilityPlayers()
        {
            foreach (KeyValuePair<string, NetworkPlayerController> kvp in _networkPlayers)
            {
                NetworkPlayerController player = kvp.Value;
                if (player.Map == _localPlayer.Map &&
                    Vector3.Distance(_localPlayer.Position, player._character.transform.position) <=
                    _settings.VisibilityDistancePlayers)
                {
                    player.Active = !player.IsWaiting;
                    continue;
                }

                if (player.Active)
                {
                    kvp.Value.Active = false;
                }
            }
        }

        private void TrySwitchVisibilityObjects()
        {
            if (_localPlayer.Map != 0)
            {
                return;
            }

            _castlePreparation.Castle?.TrySwitchVisibility(_localPlayer.Position);
            _portObject.TrySwitchVisibility(_localPlayer.Position);
            _academyObj.TrySwitchVisibility(_localPlayer.Position);
            _sailingController.TrySwitchVisibility(_localPlayer.Position);
        }

        private void UpdateMapObjects()
        {
            foreach (Mountain m in _mountains)
            {
                m.Remove();
            }

            _mountains.Clear();

            foreach (MountainConfig mountainconfig in _mapObjectsData.Mountains)
            {
                float distance = Vector3.Distance(_localPlayer.Position, mountainconfig.Point);
                if (distance < 80.0f)
                {
                    Mountain m = _mapObjectsData.InstantiateObject(0, mountainconfig.Subtype);
                    m.Init(mountainconfig.Point);
                    _mountains.Add(m);
                }
            }
        }

        private void ShowConnectionLostMessage(string message)
        {
            _appFsm.ChangeState(_connectionErrorState);
            _messageFactory.Create(message, new MessageButtonConfig("Quit", Application.Quit));
        }

        private void CheckRobberyState()
        {
            if (Vector3.Distance(_localPlayer.Position, _settings.StartRobberyPoint) < 15f)
            {
                if (!_robberyAttempt && !_npc)
                {
                    _robberyAttempt = true;
                    _npc = _characterFactory.Create(99, 1, true);
                    _npc.GetComponent<CapsuleCollider>().enabled = false;
                    _npc.Move(_settings.SpawnEnemyPoint);
                }
            }
            else
            {
                if (_robberyAttempt)
                {
                    _robberyAttempt = false;
                }
            }

            if (_npc)
            {
                _npc.SetTarget(_localPlayer.Position, TargetAction.Move, true);
                _npc.Run = true;
                if (Vector3.Distance(_npc.transform.position, _localPlayer.Position) < 1f)
                {
                    Object.Destroy(_npc.gameObject);
                    _sessionController.SendMsg(new StartRobberyRequest());
                }
            }
        }

        public void Tick()
        {
            MyTime.UpdateDeltaTime();
            
            if (_appFsm.CurrentState != _connectionErrorState)
            {
                if (_countPing < 1f && (Time.time - _pingSendTs) > 20f)
                {
                    _pingSendTs = Time.time;
                    _sessionController.SendMsg(new PingRequest());
                    _countPing++;
                }
                if (_countPing >= 1f && (Time.time - _pingResponseTs) > 30f)
                {
                    _logger.Log("Connection lost.");
                    ShowConnectionLostMessage("Connection lost.");
                }
            }

            UpdatePlayer(_localPlayer);

            if (_appFsm.CurrentState == _gameplayState)
            {
                if (_localPlayer.Map == 0)
                {
                    CheckRobberyState();
                }

                _uiOverlay.UpdateCoordinates(_localPlayer.Position,
                    _mapProvider.Transformation.WorldToChunkPos(_localPlayer.Position));
            }

            if (!_autoMove || _localPlayer.CurrentAction != TargetAction.None)
            {
                return;
            }

            if (_mapNavigation.GetNextPoint(_localPlayer.Position, _localPlayer.Forward,
                out Vector3 nextMovementPoint))
            {
                _localPlayer.SetTarget(nextMovementPoint, TargetAction.Move, false);
            }
            else
            {
                StopAutoMove();
            }
        }
    }
}
