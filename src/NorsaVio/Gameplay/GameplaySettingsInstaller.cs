/*
 * A settings asset whose serialized configs are bound into the Zenject container when installed.
 * The five map object configs share the ObjectSettings type, so each is bound under a string ID
 * and consumers must inject it with that same ID. The rest have distinct types and are bound by
 * type alone.
 */
using NorsaVio.UI.Chat;
using NorsaVio.Environment.Map.Object.Decoration.Mountain.Provider;
using NorsaVio.Environment.Map.Object.Interactive;
using NorsaVio.Environment.Weather;
using NorsaVio.Gameplay.Sailing;
using NorsaVio.Services.Authorization;
using UnityEngine;
using Zenject;

namespace NorsaVio.Gameplay
{
    [CreateAssetMenu(fileName = "GameplaySettingsInstaller", menuName = "Installers/GameplaySettingsInstaller")]
    public class GameplaySettingsInstaller : ScriptableObjectInstaller<GameplaySettingsInstaller>
    {
        public CharacterFactory.SpawnerSettings CharacterSpawnerSettings;
        
        [Header("Map object factories config")]
        public ObjectSettings TreeFactoryConfig;
        public ObjectSettings StoneFactoryConfig;
        public ObjectSettings MushroomFactoryConfig;
        public ObjectSettings HerbFactoryConfig;
        public ObjectSettings ChestFactoryConfig;

        [Header("Bag settings")]
        public BagPanel.Settings BagConfig;

        [Header("Other")]
        public VisualEffectFactory.Settings VfxFactoryConfig;
        public SailingController.Settings SailingConfig;
        public NorsaVio.Services.Authorization.Settings AuthorizationConfig;
        public NorsaVio.Environment.Weather.Settings WeatherSettings;
        public NorsaVio.Environment.Weather.Lightning.Settings LightningSettings;
        public NorsaVio.Environment.Map.Object.Decoration.Mountain.Provider.Settings MountainsProviderSettings;

        public override void InstallBindings()
        {
            Container.BindInstance(CharacterSpawnerSettings);

            Container.BindInstance(TreeFactoryConfig)
                .WithId("tree");
            Container.BindInstance(StoneFactoryConfig)
                .WithId("stone");
            Container.BindInstance(MushroomFactoryConfig)
                .WithId("mushroom");
            Container.BindInstance(HerbFactoryConfig)
                .WithId("herb");
            Container.BindInstance(ChestFactoryConfig)
                .WithId("chest");

            Container.BindInstance(BagConfig);

            Container.BindInstance(VfxFactoryConfig);
            Container.BindInstance(SailingConfig);
            Container.BindInstance(AuthorizationConfig);
            Container.BindInstance(WeatherSettings);
            Container.BindInstance(LightningSettings);
            Container.BindInstance(MountainsProviderSettings);
        }

    }
}
