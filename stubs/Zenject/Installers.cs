// Stand-in for Zenject (the DI library); a small working container with the members this project calls.
using UnityEngine;

namespace Zenject
{
    public class MonoInstaller : MonoBehaviour
    {
        internal DiContainer ContainerRef;

        protected DiContainer Container => ContainerRef;

        public virtual void InstallBindings()
        {
        }
    }

    public class ScriptableObjectInstaller : ScriptableObject
    {
        internal DiContainer ContainerRef;

        protected DiContainer Container => ContainerRef;

        public virtual void InstallBindings()
        {
        }
    }

    public class ScriptableObjectInstaller<TDerived> : ScriptableObjectInstaller
        where TDerived : ScriptableObjectInstaller<TDerived>
    {
    }
}
