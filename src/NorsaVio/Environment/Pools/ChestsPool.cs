/*
 * Hands out chests by type string. It reuses a pooled chest when that type's stack has one;
 * otherwise it creates one through ChestFactory at the origin and parents it under this pool's
 * "ChestsPool" object.
 */
using NorsaVio.Environment.Map.Object.Interactive.Chest;
using UnityEngine;
using Zenject;

namespace NorsaVio.Environment.Pools
{
    public class ChestsPool : EnvironmentObjectsPool<Chest>
    {
        [Inject] private readonly ChestFactory _factory;
        public ChestsPool() : base(new GameObject("ChestsPool")) { }

        public override Chest GetObject(string type)
        {
            Chest chest = base.GetObject(type);
            // Unity's bool test fails both for null and for destroyed objects.
            if (chest)
            {
                return chest;
            }

            chest = _factory.Create(type, Vector3.zero);
            chest.transform.parent = _parentObjects.transform;
            return chest;
        }
    }
}
