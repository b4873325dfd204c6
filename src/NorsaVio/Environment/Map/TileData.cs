/*
 * An immutable record of one map tile: its byte type index, its grid coordinates and its rotation.
 */
using UnityEngine;

namespace NorsaVio.Environment.Map
{
    public readonly struct TileData
    {
        private readonly byte _typeId;
        private readonly Vector2Int _point;
        private readonly short _direction;

        public byte Type => _typeId;

        public Vector2Int Point => _point;

        public short Direction => _direction;

        /// <summary>
        /// Type ids 10 to 16 inclusive count as water, so 10 and 16 are water while 9 and 17 are
        /// not.
        /// </summary>
        public bool IsWater => _typeId > 9 && _typeId < 17;

        public TileData(byte type, Vector2Int point, short direction)
        {
            _typeId = type;
            _point = point;
            _direction = direction;
        }
    }
}
