using NorsaVio.Environment.Map.Object.Interactive.Stone;
using UnityEngine;
using Zenject;

namespace NorsaVio.Environment.Pools
{
    /// <summary>
    /// Hands out stones by type string, reusing an idle one of that type or having StoneFactory
    /// create one at the origin under the "StonesPool" object.
    /// </summary>
    public class StonesPool : EnvironmentObjectsPool<Stone>
    {
        [Inject] private readonly StoneFactory _factory;
        public StonesPool() : base(new GameObject("StonesPool")) { }

        public override Stone GetObject(string type)
        {
            Stone stone = base.GetObject(type);
            // Unity's bool test is false for null and for destroyed objects.
            if (stone)
            {
                return stone;
            }

            stone = _factory.Create(type, Vector3.zero);
            stone.transform.parent = _parentObjects.transform;
            return stone;
        }
    }
}
