/*
 * Binds the castle preparation service and the port and academy objects, each as one shared
 * instance; the port and academy objects are created from their prefabs.
 */
using NorsaVio.Environment.Map.Object.Decoration;
using UnityEngine;
using Zenject;

namespace NorsaVio.Territories
{
    public class TerritoriesInstaller : MonoInstaller
    {
        [SerializeField]
        private PortObject _portPrefab;
        [SerializeField]
        private AcademyObject _academyPrefab;

        #region Methods
        public override void InstallBindings()
        {
            Container.Bind<CastlePreparation>().AsSingle();

            Container.Bind<PortObject>().FromComponentInNewPrefab(_portPrefab).AsSingle();
            Container.Bind<AcademyObject>().FromComponentInNewPrefab(_academyPrefab).AsSingle();
        }
        #endregion
    }
}
