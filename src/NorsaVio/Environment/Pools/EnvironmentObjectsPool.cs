/*
 * Keeps idle pooled objects in one stack per byte type id. GetObject pops and reactivates one, or
 * returns null so that derived pools can create a new object. Enumerating yields only idle
 * objects, not the ones handed out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace NorsaVio.Environment.Pools
{
    public class
        EnvironmentObjectsPool<T> : ObjectsPool, IEnumerable<T>
        where T : PoolingObject
    {
        private readonly Dictionary<byte, Stack<T>> _objects;

        public EnvironmentObjectsPool(GameObject parent) : base(parent)
        {
            _objects = new Dictionary<byte, Stack<T>>();
        }

        public IEnumerator<T> GetEnumerator()
        {
            foreach (KeyValuePair<byte, Stack<T>> pool in _objects)
            {
                foreach (T poolingObject in pool.Value)
                {
                    yield return poolingObject;
                }
            }
        }

        public virtual T GetObject(string type)
        {
            // Drops the first character and parses the rest as a decimal byte, so "x12" gives 12;
            // a non-number or a value over 255 throws.
            byte typeId = Convert.ToByte(type.Substring(1));
            return GetObject(typeId);
        }

        public virtual T GetObject(byte typeId)
        {
            // The stack is created here, and ReturnObject later relies on finding it.
            if (!_objects.ContainsKey(typeId))
            {
                _objects.Add(typeId, new Stack<T>());
            }

            if (_objects[typeId].Count > 0)
            {
                T pooled = _objects[typeId].Pop();
                pooled.gameObject.SetActive(true);
                return pooled;
            }

            // Returns null when the stack is empty.
            return default;
        }
        
        public void ReturnObject(T poolingObject)
        {
            poolingObject.ResetState();
            // A stack for TypeId must already exist, which happens on the first GetObject for that
            // type; the object goes onto it inactive after ResetState.
            _objects[poolingObject.TypeId].Push(poolingObject);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
