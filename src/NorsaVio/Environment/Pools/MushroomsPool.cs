/*
 * Hands out mushrooms by type string. It pops an idle mushroom of that type if there is one;
 * otherwise MushroomFactory creates one at the origin, parented under the "MushroomsPool" scene
 * object.
 */
using NorsaVio.Environment.Map.Object.Interactive.Mushroom;
using UnityEngine;
using Zenject;

namespace NorsaVio.Environment.Pools
{
    public class MushroomsPool : EnvironmentObjectsPool<Mushroom>
    {
        [Inject] private readonly MushroomFactory _factory;
        public MushroomsPool() : base(new GameObject("MushroomsPool")) { }

        public override Mushroom GetObject(string type)
        {
            Mushroom mushroom = base.GetObject(type);
            // Unity's bool test is false for both null and destroyed objects.
            if (mushroom)
            {
                return mushroom;
            }

            mushroom = _factory.Create(type, Vector3.zero);
            mushroom.transform.parent = _parentObjects.transform;
            return mushroom;
        }
    }
}
