/*
 * Keeps a 1000 by 1000 grid of tile records read from a binary map asset, and shows the ones
 * within ViewRange tiles of a centre as pooled Tile objects. ChangeMap fills the grid through
 * Parser and loads an optional list of edits. UpdateArea then returns tiles that left the circle
 * to the pool and spawns missing ones; an edit can delete or replace a tile. _tiles maps a grid
 * slot to its spawned tile, which lets later calls skip or return it. Tiles sit five world units
 * apart.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Newtonsoft.Json;
using System.IO;
using NorsaVio.Base;
using NorsaVio.MapUpdateGenerator;
using NorsaVio.ResourceLoading.AssetsBundle.Loader;
using Zenject;

namespace NorsaVio.Environment.Map.Provider
{
    public class MapProvider
    {
        /// <summary>
        /// Grid size; a tile's slot is (z + 500) * 1000 + (x + 500), so tile (0, 0) is slot 500500.
        /// </summary>
        private const short _tilesMapNumberX = 1000;
        private const short _tilesMapNumberZ = 1000;

        private const float _minViewRangeMult = 0.5f;
        
        [Inject] private LoaderAssetsBundle _loader;
        [Inject] private readonly Environment.Pools.EnvironmentObjectsPools _environmentObjectsPools;
        
        private readonly IAppLogger _logger;
        private readonly Settings _settings;
        private readonly Transformation _transformation;

        private readonly TileData[] _tilesData;
        private readonly Dictionary<int, Tile> _tiles;
        
        /// <summary>
        /// This starts at 0, so ViewRange is 0 until ViewRangeMult is set.
        /// </summary>
        private float viewRangeMult;
        /// <summary>
        /// Vector2Int.zero here means no area has been drawn yet, as far as the ViewRangeMult
        /// setter is concerned.
        /// </summary>
        private Vector2Int _center;
        /// <summary>
        /// Edits read from JSON; the list is empty for every map other than "map_tiles".
        /// </summary>
        private MapUpdateGenerator.TileData[] _tilesDataUpdate;

        private int ViewRange
        {
            get
            {
                // The cast truncates: RangeTiles 15 times 1.5 gives 22.
                return (int)(_settings.RangeTiles * ViewRangeMult);
            }
        }

        public float ViewRangeMult
        {
            get
            {
                return viewRangeMult;
            }
            set
            {
                // Values below 0.5 become 0.5, and there is no upper bound.
                viewRangeMult = Mathf.Clamp(value, _minViewRangeMult, float.MaxValue);
                // A centre of exactly (0, 0) counts as no area yet, so the new range takes effect
                // only at the next UpdateArea.
                if (_center != Vector2Int.zero)
                {
                    UpdateArea(_center);
                }
            }
        }

        public Transformation Transformation => _transformation;

        public MapProvider(Settings settings, IAppLogger logger)
        {
            _settings = settings;
            _logger = logger;
            _transformation = new Transformation();
            _tilesData = new TileData[_tilesMapNumberX * _tilesMapNumberZ];
            _tiles = new Dictionary<int, Tile>();
        }

        public void ChangeMap(int map)
        {
            // LoadMap resets the edit list, so it must run before LoadMapUpdate or the edits would
            // be wiped.
            LoadMap(_settings.Maps[map].Map);
            LoadMapUpdate(_settings.Maps[map].Map);
        }
        
        private void LoadMap(string map)
        {
            _logger.Log(map);
            // _loader is filled by injection, so the instance must be injected before ChangeMap is
            // called.
            using var stream = new MemoryStream(_loader.GetObject<TextAsset>(BundleType.MapsTilesData, map).bytes);
            using var reader = new BinaryReader(stream);
            // The asset starts with two Int16 chunk counts, and the rest is chunk records for
            // Parser.ParseTiles.
            _transformation.ChunkCountX = reader.ReadInt16();
            _transformation.ChunkCountZ = reader.ReadInt16();
            // The previous map's tile data is cleared, so slots this map lacks don't keep it.
            Array.Clear(_tilesData, 0, _tilesData.Length);
            Parser.ParseTiles(_tilesData, stream, reader);
            _tilesDataUpdate = Array.Empty<MapUpdateGenerator.TileData>();
        }

        private void LoadMapUpdate(string map)
        {
            // Only the map named "map_tiles" has an edit list; other maps keep the empty list
            // LoadMap set.
            if (map != "map_tiles")
            {
                return;
            }
            const string update = "map_tiles_update";
            string json_map_data = _loader.GetObject<TextAsset>(BundleType.MapsTilesData, update).text;
            _tilesDataUpdate = JsonConvert.DeserializeObject<MapUpdateGenerator.TileData[]>(json_map_data);
        }

        public void UpdateArea(Vector2Int center)
        {
            _center = center;
            // Returning tiles first frees the _tiles keys of tiles that left the circle, before
            // the loop checks ContainsKey.
            ReturningTiles();
            Vector2Int centerPoint = new Vector2Int(_center.x + 500, _center.y + 500);
            // Walks a square of side 2 * ViewRange + 1; the distance test below trims it to a
            // circle.
            for (int i = -ViewRange; i <= ViewRange; ++i)
            {
                for (int j = -ViewRange; j <= ViewRange; ++j)
                {
                    Vector2Int position = new Vector2Int(_center.x + i, _center.y + j);
                    // Uses the same slot formula as Parser.ParseTiles: with centre (10, -4) and i
                    // = j = 0, the slot is 496 * 1000 + 510 = 496510.
                    int dataId = (centerPoint.y + j) * _tilesMapNumberX + (centerPoint.x + i);

                    // Only the flat index is bounds-checked, which drops rows above or below the
                    // grid.
                    if (!(0 <= dataId && dataId < _tilesData.Length))
                    {
                        continue;
                    }

                    var data = _tilesData[dataId];
                    // A tile is skipped if its stored Point is outside the circle, if it is
                    // already spawned, or if an edit handled it. TryUpdateTile runs only when the
                    // first two checks pass.
                    if (Vector2Int.Distance(data.Point, _center) > ViewRange ||
                        _tiles.ContainsKey(dataId) || TryUpdateTile(position, dataId))
                    {
                        continue;
                    }
                    AddTile(data.Type, dataId, data.Point, data.Direction);
                }
            }
        }

        /// <summary>
        /// Returns true when an edit covers this tile. A Delete edit calls
        /// ManagerUpdateMap.DeleteObject at the tile's world position and spawns nothing; an Update
        /// edit spawns the named tile with the edit's rotation. With no edit it returns false, and
        /// UpdateArea spawns the stored tile.
        /// </summary>
        private bool TryUpdateTile(Vector2Int position, int id)
        {
            TileUpdateData dataUpdate = GetUpdateData(position);
            if (dataUpdate.UpdateType == UpdateType.None)
            {
                return false;
            }

            var data = _tilesData[id];
            if (dataUpdate.UpdateType == UpdateType.Delete)
            {
                // Nothing is added to _tiles here, so this runs again on every UpdateArea while
                // the tile is in range.
                ManagerUpdateMap.DeleteObject(data.Point.x * 5, data.Point.y * 5);
            }
            else
            {
                // The tile name becomes the same byte type index that the pools and TileFactory
                // use.
                byte newTileId = _loader.GetObjectIndex(BundleType.Tiles, dataUpdate.NewNameTile);
                AddTile(newTileId, id, data.Point, dataUpdate.AngleRotation);
            }
            return true;
        }

        private void AddTile(byte typeId, int id, Vector2Int position, short angleRotation)
        {
            // Reuses a pooled tile of this type, or builds a new one through TilesPool.
            var tile = _environmentObjectsPools.GetObject<Tile>(typeId);
            // Sets the rotation about the vertical axis in degrees, overwriting any rotation a
            // reused tile still has.
            tile.transform.eulerAngles = (Vector3.up * angleRotation);
            tile.transform.position = new Vector3(position.x * 5, 0, position.y * 5);
            // Add throws ArgumentException on a duplicate id; UpdateArea checks ContainsKey before
            // calling this.
            _tiles.Add(id, tile);
        }

        private void ReturningTiles()
        {
            // Iterates over a copy, since entries are removed inside the loop.
            foreach (var tile in _tiles.ToList())
            {
                if (!WithinArea(tile.Value.transform.position))
                {
                    // ReturnObject moves the tile to the origin and deactivates it before stacking
                    // it.
                    _environmentObjectsPools.ReturnObject(tile.Value);
                    _tiles.Remove(tile.Key);
                }
            }
        }

        public bool WithinArea(Vector3 position)
        {
            Vector2Int tilePos = _transformation.WorldToTilePos(position);
            // The distance is Euclidean in tiles, so the area is a circle.
            return Vector2Int.Distance(_center, tilePos) <= ViewRange;
        }

        public bool ChunkContainsWater(Vector2Int chunkId)
        {
            var point = new Vector2Int(chunkId.x, chunkId.y);
            // Reads only the slot at chunkId.y * 1000 + chunkId.x; an index outside 0 to 999999
            // throws IndexOutOfRangeException.
            int index = point.y * _tilesMapNumberX + point.x;
            return _tilesData[index].IsWater;
        }

        public string GetMapName(int map)
        {
            return _settings.Maps[map].Name;
        }
        
        /// <summary>
        /// Searches the edit list in order for an entry whose position equals the tile's world x
        /// and z exactly.
        /// </summary>
        private TileUpdateData GetUpdateData(Vector2Int position)
        {
            TileUpdateData tileData = default;
            tileData.UpdateType = UpdateType.None;
            // Array.Empty returns one shared instance, so this reference test matches the empty
            // list that LoadMap sets.
            if (_tilesDataUpdate == Array.Empty<MapUpdateGenerator.TileData>() || _tilesDataUpdate == null)
            {
                return tileData;
            }

            float x = position.x * 5f;
            float y = position.y * 5f;
            
            foreach (var tile in _tilesDataUpdate)
            {
                if(tile.position[0] == x && tile.position[1] == y)
                {
                    // Enum.Parse throws if the entry's type names no UpdateType member.
                    tileData.UpdateType = (UpdateType)Enum.Parse(typeof(UpdateType), tile.type);
                    // Only Update entries carry a replacement tile name and rotation.
                    if (tileData.UpdateType == UpdateType.Update)
                    {
                        tileData.NewNameTile = tile.newTileName;
                        tileData.AngleRotation = tile.newAngleRotation;
                    }
                    return tileData;
                }
            }
            return tileData;
        }
    }

    /// <summary>
    /// Reads chunk records until the stream ends. Each record is two Int16 chunk coordinates
    /// followed by 25 tiles of 7 bytes (type byte, Int16 x, Int16 z, Int16 rotation), so 179 bytes
    /// per chunk. BinaryReader reads little-endian.
    /// </summary>
    internal static class Parser
    {
        internal static void ParseChunks(Dictionary<Vector2Int, Chunk> chunks, MemoryStream stream,
            BinaryReader reader)
        {
            // A stream that ends partway through a record makes the reader throw
            // EndOfStreamException.
            while (stream.Position < stream.Length)
            {
                short posX = reader.ReadInt16();
                short posY = reader.ReadInt16();
                var id = new Vector2Int(posX, posY);

                const int tilesPerChunk = 25;
                int index = tilesPerChunk;

                var chunk = new Chunk(id, tilesPerChunk);
                // Add throws ArgumentException if two chunks share an id.
                chunks.Add(id, chunk);

                while (index-- > 0)
                {
                    chunk.AddTile(ParseTile(reader));
                }
            }
        }

        internal static void ParseTiles(TileData[] tilesData, MemoryStream stream,
            BinaryReader reader)
        {
            while (stream.Position < stream.Length)
            {
                // The chunk coordinates are read only to step past them.
                reader.ReadInt16();//posX
                reader.ReadInt16();//posY

                const int tilesPerChunk = 25;
                int index = tilesPerChunk;

                while (index-- > 0)
                {
                    TileData tileData = ParseTile(reader);
                    // Each tile goes to the slot given by its own coordinates, so tile (-500,
                    // -500) lands in slot 0.
                    tilesData[(tileData.Point.y + 500) * 1000 + (tileData.Point.x + 500)] = tileData;
                }
            }
        }

        private static TileData ParseTile(BinaryReader reader)
        {
            byte type = reader.ReadByte();
            short posX = reader.ReadInt16();
            short posZ = reader.ReadInt16();
            short rotation = reader.ReadInt16();

            return new TileData(type, new Vector2Int(posX, posZ), rotation);
        }
    }
}
