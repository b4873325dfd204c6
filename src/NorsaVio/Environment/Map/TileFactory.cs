/*
 * Builds a tile by instantiating, through the Zenject container, the prefab stored at a type index
 * in the Tiles bundle, so the new object's injections are filled.
 */
using System;
using NorsaVio.ResourceLoading.AssetsBundle.Loader;
using UnityEngine;
using Zenject;

namespace NorsaVio.Environment.Map
{
    public class TileFactory : IFactory<byte, Tile>
    {
        [Inject] private LoaderAssetsBundle _loader;

        private DiContainer _container;
        private GameObject[] _tiles;

        public TileFactory(DiContainer container)
        {
            _container = container;
        }

        public Tile Create(byte typeId)
        {
            GameObject tilePrefab = _loader.GetObject<GameObject>(BundleType.Tiles, typeId);
            var tile = _container.InstantiatePrefab(tilePrefab).GetComponent<Tile>();

            // A prefab without a Tile component is rejected with an exception.
            if (tile == null)
            {
                throw new Exception("Unacceptable tile prefab.");
            }

            // The pool's ReturnObject finds the right stack by TypeId, so it must match the
            // requested type.
            tile.TypeId = typeId;

            return tile;
        }
    }
}
