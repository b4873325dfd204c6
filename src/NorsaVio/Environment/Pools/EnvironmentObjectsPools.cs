/*
 * Routes requests to one of six injected pools by the requested component type. Awake builds the
 * type-to-pool map, so GetObject and ReturnObject work only after Awake has run. Pools are keyed
 * by exact type, so T must be one of the six registered types.
 */
using System;
using System.Collections.Generic;
using NorsaVio.Environment.Map;
using NorsaVio.Environment.Map.Object.Interactive.Chest;
using NorsaVio.Environment.Map.Object.Interactive.Tree;
using NorsaVio.Environment.Map.Object.Interactive.Stone;
using NorsaVio.Environment.Map.Object.Interactive.Mushroom;
using NorsaVio.Environment.Map.Object.Interactive.Herb;
using Zenject;

namespace NorsaVio.Environment.Pools
{
    public class EnvironmentObjectsPools : UnityEngine.MonoBehaviour
    {
        [Inject] private readonly TilesPool _tilesPool;
        [Inject] private readonly TreesPool _treesPool;
        [Inject] private readonly StonesPool _stonesPool;
        [Inject] private readonly MushroomsPool _mushroomsPool;
        [Inject] private readonly HerbsPool _herbsPool;
        [Inject] private readonly ChestsPool _chestsPool;
        
        private Dictionary<Type, ObjectsPool> _pools;

        private void Awake()
        {
            _pools = new Dictionary<Type, ObjectsPool>();
            _pools.Add(typeof(Tree), _treesPool);
            _pools.Add(typeof(Tile), _tilesPool);
            _pools.Add(typeof(Stone), _stonesPool);
            _pools.Add(typeof(Mushroom), _mushroomsPool);
            _pools.Add(typeof(Herb), _herbsPool);
            _pools.Add(typeof(Chest), _chestsPool);
        }

        public T GetObject<T>(string type) where T : PoolingObject
        {
            // The string form drops the first character and passes the rest as the type id.
            return (GetPool(typeof(T)) as EnvironmentObjectsPool<T>).GetObject(type);
        }
        
        /// <summary>
        /// For Tile, a miss creates a new tile through TilesPool's override. The other pools
        /// override only the string form, so a byte request to them returns null when their stack
        /// is empty.
        /// </summary>
        public T GetObject<T>(byte typeId) where T : PoolingObject
        {
            return (GetPool(typeof(T)) as EnvironmentObjectsPool<T>).GetObject(typeId);
        }

        private ObjectsPool GetPool(Type type)
        {
            if (!_pools.ContainsKey(type))
            {
                // An unregistered type gives null here, so GetObject needs a registered T.
                return null;
            }

            return _pools[type];
        }

        public void ReturnObject<T>(T poolingObject) where T : PoolingObject
        {
            // The lookup uses the static type T, not the object's runtime type, so an object
            // passed as a base type matches no pool and is left as it is.
            Type type = typeof(T);
            if (_pools.ContainsKey(type) == false)
            {
                return;
            }

            (_pools[type] as EnvironmentObjectsPool<T>).ReturnObject(poolingObject);
        }
    }
}
