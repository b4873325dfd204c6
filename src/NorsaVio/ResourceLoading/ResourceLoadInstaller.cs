/*
 * Creates the asset bundle loader from a prefab and binds it as a single instance.
 */
using NorsaVio.ResourceLoading.AssetsBundle.Loader;
using UnityEngine;
using Zenject;

namespace NorsaVio.ResourceLoading
{
    public class ResourceLoadInstaller : MonoInstaller
    {
        #region Fields
        [SerializeField]
        private LoaderAssetsBundle _prefabAssetsBundle;
        #endregion

        #region Methods
        public override void InstallBindings()
        {
            // Instantiating through the container fills the loader's injected fields, such as its
            // message factory, before this same instance is bound for every consumer.
            var resource = Container.InstantiatePrefabForComponent<LoaderAssetsBundle>(_prefabAssetsBundle);
            Container.Bind<LoaderAssetsBundle>().FromInstance(resource).AsSingle();
        }
        #endregion
    }
}
