/*
 * A pooled map tile whose TileType decides whether it is walkable (Ground, Road or Castle) and
 * whether spawning is allowed on it (Ground only). Its Factory builds a tile from a byte type
 * index.
 */
using NorsaVio.Environment.Pools;
using Zenject;

namespace NorsaVio.Environment.Map
{
    public class Tile : PoolingObject
    {
        public class Factory : Zenject.Factory<byte, Tile>
        {
        }

        public TileType TileType;

        public bool Walkable
        {
            get
            {
                return TileType == TileType.Ground || TileType == TileType.Road || TileType == TileType.Castle;
            }
        }

        public bool AllowSpawn
        {
            get
            {
                return TileType == TileType.Ground;
            }
        }
    }
}
