/*
 * Base factory for interactive objects. It looks up the preset prefab for a type code in the given
 * bundle, then creates a copy through the DI container. The loader arrives by field injection, so
 * Create must run only after Zenject has injected this factory.
 */
using System;
using NorsaVio.ResourceLoading.AssetsBundle.Loader;
using UnityEngine;
using Zenject;

namespace NorsaVio.Environment.Map.Object.Interactive
{
    public class ObjectInteractiveFactory<T> : PlaceholderFactory<string, Vector3, T> where T : ObjectInteractive
    {
        [Inject] private LoaderAssetsBundle _loader;

        private readonly DiContainer _container;
        private readonly ObjectSettings _settings;
        private readonly BundleType _bundleType;

        public ObjectInteractiveFactory(DiContainer container, ObjectSettings settings, BundleType bundleType)
        {
            _container = container;
            _settings = settings;
            _bundleType = bundleType;
        }

        public T Create(string type, Vector3 pos)
        {
            var prefab = _settings.GetPrefab<T>(_loader, type, _bundleType);

            // An unknown type code fails loudly instead of returning null.
            if (prefab == null)
                throw new Exception($"No preset for {typeof(T)} type {type} exists");

            // Creating the copy through the container lets Zenject inject the new object's
            // components.
            return _container.InstantiatePrefab(prefab).GetComponent<T>();
        }
    }
}
