/*
 * Base of all pools, holding the scene object that newly created pooled objects are parented
 * under.
 */
using UnityEngine;

namespace NorsaVio.Environment.Pools
{
    public class ObjectsPool
    {
        protected readonly GameObject _parentObjects;

        protected ObjectsPool(GameObject parent)
        {
            _parentObjects = parent;
        }
    }
}
