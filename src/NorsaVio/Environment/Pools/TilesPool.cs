/*
 * Hands out tiles by byte type index. It reuses an idle tile of that index, or has Tile.Factory
 * build one and parents it under the "TilesPool" object.
 */
using NorsaVio.Environment.Map;
using UnityEngine;
using Zenject;

namespace NorsaVio.Environment.Pools
{
    public class TilesPool : EnvironmentObjectsPool<Tile>
    {
        [Inject] private readonly Tile.Factory _factory;
        public TilesPool() : base(new GameObject("TilesPool")) { }

        /// <summary>
        /// The string form in the base class also ends up here, so both forms create on a miss.
        /// </summary>
        public override Tile GetObject(byte typeId)
        {
            Tile tile = base.GetObject(typeId);
            if (tile)
            {
                return tile;
            }

            tile = _factory.Create(typeId);
            tile.transform.parent = _parentObjects.transform;
            return tile;
        }
    }
}
