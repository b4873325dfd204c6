/*
 * Picks the next road tile to head for. It probes a 3×3 grid of points 5 units apart around the
 * position, skips the tile returned last time, and keeps the tile closest to a point 2.5 units
 * ahead along the direction. The chosen tile is stored, so consecutive calls do not return the
 * same tile twice in a row.
 */
using NorsaVio.Environment.Map;
using NorsaVio.Gameplay;
using NorsaVio.Helpers;
using UnityEngine;

namespace NorsaVio.Gameplay
{
    public class MapNavigationProvider : IMapNavigationProvider
    {
        private Tile _prevTile;
        
        public bool GetNextPoint(Vector3 position, Vector3 direction, out Vector3 next)
        {
            RaycastHelper.SnapToGround(ref position);
                
            Tile nextTile = null;

            // For example, a position at the origin with direction (1,0,0) aims at (2.5,0,0).
            var dirDistVec = position + direction * 2.5f;

            for (int i = -1; i < 2; i++)
            {
                for (int j = -1; j < 2; j++)
                {
                    // Probes start at height 5, and the snapped y is not used. The x and z offsets
                    // are -5, 0 and 5.
                    var checkPosition = new Vector3(position.x + i * 5, 5, position.z + j * 5);
                    var tile = RaycastHelper.GetTile(checkPosition);
                    
                    if (tile == null)
                        continue;

                    if (tile.TileType != TileType.Road)
                        continue;

                    // Only the most recently returned tile is excluded.
                    if (tile == _prevTile)
                        continue;

                    if (nextTile == null)
                    {
                        nextTile = tile;
                    }
                    else
                    {
                        // A strictly closer tile replaces the current pick, so on a tie the
                        // earlier probe wins.
                        if (Vector3.Distance(dirDistVec, tile.transform.position) <
                            Vector3.Distance(dirDistVec, nextTile.transform.position))
                        {
                            nextTile = tile;
                        }
                    }
                }
            }

            if (nextTile != null)
            {
                _prevTile = nextTile;
                next = nextTile.transform.position;
                return true;
            }
                
            // next is zero and the result false when no new road tile is found.
            next = Vector3.zero;
            return false;
        }
    }
}
