/*
 * Hands out herbs by type string. It reactivates a pooled herb of that type, or else HerbFactory
 * makes one at the origin under the "HerbsPool" object.
 */
using NorsaVio.Environment.Map.Object.Interactive.Herb;
using UnityEngine;
using Zenject;

namespace NorsaVio.Environment.Pools
{
    public class HerbsPool : EnvironmentObjectsPool<Herb>
    {
        [Inject] private readonly HerbFactory _factory;
        /// <summary>
        /// The parent object is created in the scene when the pool is constructed.
        /// </summary>
        public HerbsPool() : base(new GameObject("HerbsPool")) { }

        public override Herb GetObject(string type)
        {
            Herb herb = base.GetObject(type);
            if (herb)
            {
                return herb;
            }

            herb = _factory.Create(type, Vector3.zero);
            herb.transform.parent = _parentObjects.transform;
            return herb;
        }
    }
}
