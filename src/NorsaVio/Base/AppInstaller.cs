/*
 * Registers the application's services, factories, scene components and screen states with the
 * Zenject container. Almost every binding is AsSingle, so each type resolves to one shared
 * instance. The state classes rely on this, because ApplicationFSM and the input managers compare
 * states by reference. Components come either from prefabs instantiated on first resolve
 * (FromComponentInNewPrefab) or from objects the installer already references in the scene
 * (FromComponentOn). The battle visualizer implementation is chosen at install time from the
 * launcher settings.
 */
using NorsaVio.Base.AppFSM;
using NorsaVio.Battle;
using NorsaVio.Environment.Map;
using NorsaVio.Environment.Map.Object.Interactive.Chest;
using NorsaVio.Environment.Map.Object.Interactive.Herb;
using NorsaVio.Environment.Map.Object.Interactive.Mushroom;
using NorsaVio.Environment.Map.Object.Interactive.Stone;
using NorsaVio.Environment.Map.Object.Interactive.Tree;
using NorsaVio.Environment.Map.Provider;
using NorsaVio.Environment.Weather;
using NorsaVio.Environment.Weather.TimeDay;
using NorsaVio.Gameplay;
using NorsaVio.Gameplay.Sailing;
using NorsaVio.Helpers;
using NorsaVio.Launcher;
using NorsaVio.Network;
using NorsaVio.Services;
using NorsaVio.Services.Authorization;
using NorsaVio.Services.MessageConverter;
using NorsaVio.UI.Battle;
using NorsaVio.WorldSpaceBattle;
using UnityEngine;
using Zenject;

namespace NorsaVio.Base
{
    public class AppInstaller : MonoInstaller
    {
        [SerializeField]
        private OrbitCamera _cameraPrefab;

        [SerializeField]
        private TargetPointer _targetPointerPrefab;

        [SerializeField]
        private MinimapCamera _minimapCamera;

        [SerializeField]
        private TimeOfWorld _time;

        [SerializeField]
        private SkyVisualizator _sky;

        [SerializeField]
        private GraphicsQuality _graphicsQuality;

        [Space]
        [SerializeField]
        private ObjectHandlers _objectHandlers;

        [SerializeField]
        private UIBattleVisualizer _uiBattleVisualizerPrefab;

        [SerializeField]
        private WorldSpaceBattleVisualizer _worldSpaceBattle;

        public override void InstallBindings()
        {
            Container.Bind<IAppLogger>().To<AppLogger>().AsSingle();
            // BindInterfacesAndSelfTo also registers each interface the class implements. This
            // lets Zenject drive it through interfaces such as ITickable, and it can still be
            // injected by its own type.
            Container.BindInterfacesAndSelfTo<SessionController>().AsSingle();

            //factories
            Container.BindFactory<byte, Tile, Tile.Factory>().FromFactory<TileFactory>();
            // Factory type parameters list the Create arguments first and the product last. These
            // map object factories take a string and a Vector3 and build the object through the
            // named factory class.
            Container.BindFactory<string, Vector3, NorsaVio.Environment.Map.Object.Interactive.Tree.Tree, TreeFactory>().FromFactory<TreeFactory>();
            Container.BindFactory<string, Vector3, Stone, StoneFactory>().FromFactory<StoneFactory>();
            Container.BindFactory<string, Vector3, Mushroom, MushroomFactory>().FromFactory<MushroomFactory>();
            Container.BindFactory<string, Vector3, Herb, HerbFactory>().FromFactory<HerbFactory>();
            Container.BindFactory<string, Vector3, NorsaVio.Environment.Map.Object.Interactive.Chest.Chest, ChestFactory>().FromFactory<ChestFactory>();
            // The arguments here are two ints and a bool, and creation is delegated to
            // CharacterFactory.
            Container.BindFactory<int, int, bool, CharController, CharController.Factory>().FromFactory<CharacterFactory>();
            // Unlike the bindings above, no custom factory class is given for
            // NetworkPlayerController.
            Container.BindFactory<string, int, int, bool, NetworkPlayerController, NetworkPlayerController.Factory>().AsSingle();
            Container.BindFactory<string, Vector3, float, VisualEffect, VisualEffect.Factory>().FromFactory<VisualEffectFactory>();

            //map
            Container.Bind<MapProvider>().AsSingle();
            // The ObjectHandlers prefab is instantiated when first resolved, and the component is
            // taken from that instance.
            Container.Bind<ObjectHandlers>().FromComponentInNewPrefab(_objectHandlers).AsSingle();
            Container.Bind<TreesHandler>().AsSingle();
            Container.Bind<StonesHandler>().AsSingle();
            Container.Bind<MushroomsHandler>().AsSingle();
            Container.Bind<HerbsHandler>().AsSingle();
            Container.Bind<ChestsHandler>().AsSingle();
            Container.Bind<OSQualifier>().AsSingle();

            // The local player controller is bound with its interfaces, so one instance serves
            // both its own type and any interface it implements.
            Container.BindInterfacesAndSelfTo<LocalPlayerController>().AsSingle();
            Container.Bind<OrbitCamera>().FromComponentInNewPrefab(_cameraPrefab).AsSingle();
            Container.Bind<TargetPointer>().FromComponentInNewPrefab(_targetPointerPrefab).AsSingle();
            Container.Bind<MinimapCamera>().FromComponentInNewPrefab(_minimapCamera).AsSingle();

            // These three components are taken from objects already in the scene through the
            // serialized references; no new instances are created.
            Container.Bind<TimeOfWorld>().FromComponentOn(_time.gameObject).AsSingle();
            Container.Bind<SkyVisualizator>().FromComponentOn(_sky.gameObject).AsSingle();
            Container.Bind<GraphicsQuality>().FromComponentOn(_graphicsQuality.gameObject).AsSingle();

            Container.Bind<Authorization>().AsSingle();
            Container.Bind<MessageConverter>().AsSingle();

            Container.Bind<ErrorHandler>().AsSingle();
            Container.Bind<PlayerInfoErrors>().AsSingle();

            // The container creates a new GameObject to host AsyncProvider; PopupMessageService
            // uses it to run coroutines.
            Container.Bind<AsyncProvider>().FromNewComponentOnNewGameObject().AsSingle();
            Container.Bind<IResourceProvider>().To<NetworkResourceProvider>().AsSingle();
            Container.Bind<IGifProvider>().To<GifProvider>().AsSingle();
            Container.Bind<INetworkCacheProvider>().To<MemoryCacheProvider>().AsSingle();

            Container.Bind<IMapNavigationProvider>().To<MapNavigationProvider>().AsSingle();

            Container.Bind<BattleController>().AsSingle();
            // Bound with its interfaces, this manager is the IInputSource that consumers receive,
            // and as an ITickable it is ticked every frame by Zenject.
            Container.BindInterfacesAndSelfTo<StandaloneInputManager>().AsSingle();
            // A nonzero BattleType selects the world-space visualizer and zero selects the UI
            // visualizer. Each is built from its own prefab, and BattleState and the other states
            // see it only through IBattleVisualizer.
            if (LauncherSettings.Settings.BattleType != 0)
                Container.Bind<IBattleVisualizer>().To<WorldSpaceBattleVisualizer>().FromComponentInNewPrefab(_worldSpaceBattle).AsSingle();
            else
                Container.Bind<IBattleVisualizer>().To<UIBattleVisualizer>().FromComponentInNewPrefab(_uiBattleVisualizerPrefab).AsSingle();
            
            //bind states
            Container.Bind<ApplicationFSM>().AsSingle();
            // Each state is one shared instance. ApplicationFSM.EqualsState and the input
            // managers' Tick checks compare states by reference, so a separately created instance
            // would never match.
            Container.Bind<LoadingState>().AsSingle();
            Container.Bind<LoginState>().AsSingle();
            Container.Bind<GameplayState>().AsSingle();
            Container.Bind<PausedState>().AsSingle();
            Container.Bind<ConnectionErrorState>().AsSingle();
            Container.Bind<BattleState>().AsSingle();
            Container.Bind<ProgressState>().AsSingle();
            Container.Bind<CraftProgressState>().AsSingle();
            Container.Bind<UIMagicState>().AsSingle();
            Container.Bind<UIContainerState>().AsSingle();
            Container.Bind<UIChatState>().AsSingle();
            Container.Bind<UIMapState>().AsSingle();
            Container.Bind<UIBagState>().AsSingle();
            Container.Bind<UIQuestState>().AsSingle();
            Container.Bind<UIAbilsState>().AsSingle();
            Container.Bind<UILogsState>().AsSingle();
            Container.Bind<UIPlayerInfoState>().AsSingle();
            Container.Bind<UISettingsState>().AsSingle();

            Container.Bind<SailingController>().AsSingle();

            // AppController is bound with its interfaces, so GameplayState's StopAutoMove call
            // reaches this same instance.
            Container.BindInterfacesAndSelfTo<AppController>().AsSingle();
        }
    }
}
