/*
 * Read-only spawn record pairing a map id with a world position; the position comes by
 * in-reference and is stored as a Vector3 copy.
 */
using UnityEngine;

namespace NorsaVio.Gameplay.Local.Player
{
    public struct PlayerSpawnData
    {
        private int _mapId;
        private Vector3 _position;

        public int MapId => _mapId;
        
        public Vector3 Position => _position;

        public PlayerSpawnData(int mapId, in Vector3 position)
        {
            _mapId = mapId;
            _position = position;
        }
    }
}
