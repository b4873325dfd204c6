/*
 * Holds the tiles of one map chunk under a grid id, in the order AddTile receives them. Tiles
 * streams them lazily, and ContainsWater scans them for a water type.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NorsaVio.Environment.Map
{
    public class Chunk
    {
        private readonly Vector2Int _id;
        private readonly List<TileData> _tiles;

        public Vector2Int Id => _id;

        /// <summary>
        /// count only presizes the list, so more tiles can still be added.
        /// </summary>
        public Chunk(Vector2Int id, int count)
        {
            _id = id;
            _tiles = new List<TileData>(count);
        }

        public void AddTile(TileData data)
        {
            _tiles.Add(data);
        }

        /// <summary>
        /// This is lazy, so adding a tile while the result is being enumerated throws
        /// InvalidOperationException.
        /// </summary>
        public IEnumerable<TileData> Tiles()
        {
            foreach (var tile in _tiles)
            {
                yield return tile;
            }
        }

        /// <summary>
        /// A chunk with no tiles returns false.
        /// </summary>
        public bool ContainsWater()
        {
            foreach (var tile in _tiles)
            {
                if (tile.IsWater)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
