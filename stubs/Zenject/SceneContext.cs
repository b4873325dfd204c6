// Stand-in for Zenject (the DI library); a small working container with the members this project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;

namespace Zenject
{
    // The host adds it to a scene object, fills the installer lists and calls Run.
    public class SceneContext : MonoBehaviour
    {
        public List<ScriptableObjectInstaller> ScriptableObjectInstallers = new List<ScriptableObjectInstaller>();
        public List<MonoInstaller> Installers = new List<MonoInstaller>();

        private readonly List<ITickable> _tickables = new List<ITickable>();
        private readonly List<IDisposable> _disposables = new List<IDisposable>();

        public DiContainer Container { get; private set; }

        /// <summary>
        /// Nothing in this stub calls Run by itself, so the host has to. Zenject's own SceneContext
        /// runs itself from Awake by default.
        /// </summary>
        public void Run()
        {
            if (Container != null)
            {
                throw new ZenjectException("SceneContext.Run was already called");
            }
            Container = new DiContainer();
            Container.Inject(this);
            foreach (var installer in ScriptableObjectInstallers.Where(i => i != null))
            {
                installer.ContainerRef = Container;
                Container.Inject(installer);
                installer.InstallBindings();
            }
            foreach (var installer in Installers.Where(i => i != null))
            {
                installer.ContainerRef = Container;
                Container.Inject(installer);
                installer.InstallBindings();
            }
            foreach (var behaviour in Engine.SceneRoots().ToList().SelectMany(DiContainer.InjectablesUnder).ToList())
            {
                Container.Inject(behaviour);
            }
            var initializables = new List<IInitializable>();
            foreach (var binding in Container.Bindings.ToList())
            {
                var contracts = binding.Contracts;
                if (contracts.Contains(typeof(IInitializable)) || contracts.Contains(typeof(ITickable)) || contracts.Contains(typeof(IDisposable)))
                {
                    var instance = Container.GetInstance(binding);
                    AddOnce(initializables, instance, contracts);
                    AddOnce(_tickables, instance, contracts);
                    AddOnce(_disposables, instance, contracts);
                }
            }
            foreach (var initializable in initializables)
            {
                initializable.Initialize();
            }
        }

        private static void AddOnce<T>(List<T> list, object instance, List<Type> contracts)
        {
            if (contracts.Contains(typeof(T)) && !list.Any(x => ReferenceEquals(x, instance)))
            {
                list.Add((T)instance);
            }
        }

        private void Update()
        {
            foreach (var tickable in _tickables.ToList())
            {
                try
                {
                    tickable.Tick();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private void OnDestroy()
        {
            foreach (var disposable in _disposables)
            {
                try
                {
                    disposable.Dispose();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            _disposables.Clear();
            _tickables.Clear();
        }
    }
}
