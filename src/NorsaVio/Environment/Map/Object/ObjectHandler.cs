/*
 * Keeps the live pooled objects of one kind, keyed by an id built from their x and z. Positions
 * arrive through AddItemData and are queued until UpdateArea. UpdateArea first returns objects
 * outside the map area to the pools, then places the queued entries and empties the queue.
 */
using System.Collections.Generic;
using System.Linq;
using NorsaVio.Environment.Map.Provider;
using NorsaVio.Environment.Pools;
using NorsaVio.Helpers;
using UnityEngine;
using Zenject;

namespace NorsaVio.Environment.Map.Object
{
    public class ObjectHandler<T> where T : PoolingObject
    {
        [Inject] private readonly EnvironmentObjectsPools _environmentObjectsPools;
        [Inject] private readonly MapProvider _mapProvider;

        /// <summary>
        /// Queued positions waiting for the next UpdateArea.
        /// </summary>
        private readonly List<(float x, float z, string type)> _objectsData;
        /// <summary>
        /// Live objects keyed by the id that ObjectInteractive.GetId derives from x and z.
        /// </summary>
        private readonly Dictionary<int, PoolingObject> _objects;

        public ObjectHandler()
        {
            _objects = new Dictionary<int, PoolingObject>();
            _objectsData = new List<(float x, float z, string type)>();
        }

        public void AddItemData((float x, float z, string type) itemData)
        {
            _objectsData.Add(itemData);
        }

        public void UpdateArea()
        {
            // Removes objects that have left the area before adding new ones, so an entry coming
            // back at a returned position can be placed again.
            ReturningObjects();
            foreach (var data in _objectsData) TryAddObject(data.type, new Vector3(data.x, 0f, data.z));

            // Clearing means each queued entry is tried once; one blocked by an obstacle must be
            // queued again to retry.
            _objectsData.Clear();
        }

        private void ReturningObjects()
        {
            // Iterates over a copy because entries are removed from the dictionary inside the
            // loop.
            foreach (var objInfo in _objects.ToList())
                if (!_mapProvider.WithinArea(objInfo.Value.transform.position))
                {
                    _environmentObjectsPools.ReturnObject(objInfo.Value as T);
                    _objects.Remove(objInfo.Key);
                }
        }

        public bool TryRemoveObject(int hash)
        {
            var item = TryGetItemByHash(hash);
            if (item == null)
                return false;

            // The object goes back to the pool before its key is dropped, so a found item is never
            // lost.
            _environmentObjectsPools.ReturnObject(item);
            _objects.Remove(hash);
            return true;
        }

        private void TryAddObject(string type, Vector3 position)
        {
            var id = Interactive.ObjectInteractive.GetId(position.x, position.z);
            // An object already tracked at the same x and z is not duplicated.
            if (_objects.ContainsKey(id))
                return;

            var result = _environmentObjectsPools.GetObject<T>(type);
            // The pooled object is taken first so that its collider radius can be used for the
            // obstacle check.
            var hittingObstacle = RaycastHelper.HittingObstacle(position, result.RadiusCollider);
            if (hittingObstacle != null)
            {
                Debug.Log(
                    $"Can't spawn item at position ({type}, {position.x}, {position.z}, there is an obstacle");

                // On a hit the object goes straight back to the pool and is not tracked.
                _environmentObjectsPools.ReturnObject(result);
                return;
            }

            // Init runs only once the spot is clear, just before the object is recorded under its
            // id.
            result.Init(position);
            _objects.Add(id, result);
        }

        public T TryGetItemByHash(int hash)
        {
            // Returns null when the id is unknown, or when the stored object is not of type T.
            if (_objects.ContainsKey(hash))
                return _objects[hash] as T;

            return null;
        }
    }
}
