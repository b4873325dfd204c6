/*
 * Registers the environment services as single instances: six object pools, plus the pools
 * component and the weather manager, each made from a new copy of its serialized prefab.
 */
using NorsaVio.Environment.Map.Object.Decoration.Mountain.Provider;
using NorsaVio.Environment.Pools;
using NorsaVio.Environment.Weather;
using UnityEngine;
using Zenject;

namespace NorsaVio.Environment.Map.Object
{
    public class EnvironmentInstaller : MonoInstaller
    {
        [SerializeField] private EnvironmentObjectsPools _environmentObjectsPools;
        [SerializeField] private WeatherManager _weatherManager;

        public override void InstallBindings()
        {
            Container.Bind<TilesPool>().AsSingle();
            Container.Bind<TreesPool>().AsSingle();
            Container.Bind<StonesPool>().AsSingle();
            Container.Bind<MushroomsPool>().AsSingle();
            Container.Bind<HerbsPool>().AsSingle();
            Container.Bind<ChestsPool>().AsSingle();

            Container.Bind<EnvironmentObjectsPools>().FromComponentInNewPrefab(_environmentObjectsPools).AsSingle();
            Container.Bind<WeatherManager>().FromComponentInNewPrefab(_weatherManager).AsSingle();

            // Binding the interfaces as well makes Zenject call MountainsProvider.Initialize,
            // which fills Mountains.
            Container.BindInterfacesAndSelfTo<MountainsProvider>().AsSingle();
        }
    }
}
