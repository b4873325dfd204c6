using UnityEngine;

namespace NorsaVio.Environment.Map.Provider
{
    /// <summary>
    /// Converts between world coordinates, chunk indices and tile indices for a square map of
    /// MapSize world units centred on the origin.
    /// </summary>
    public class Transformation
    {
        private const int _tileSide = 5;
        private const float _mapSize = 5000f;
        private readonly float _mapMinValue;
        private readonly float _mapMaxValue;
        private float _chunkCountX;
        private float _chunkCountZ;

        public float MapSize => _mapSize;

        public float ChunkCountX {
            get => _chunkCountX;
            // The stored value is the last chunk index, not the count, so setting 10 maps the
            // world range onto chunk indices 0 to 9.
            set => _chunkCountX = value - 1f;
        }

        public float ChunkCountZ {
            get => _chunkCountZ;
            set => _chunkCountZ = value - 1f;
        }

        public Transformation()
        {
            // The range is shifted by half a tile, so with a tile side of 5 and a map of 5000 it
            // runs from -2502.5 to 2497.5.
            var halfTileSide = _tileSide / 2f;
            var halfTiledMapSize = _mapSize / 2f;
            _mapMinValue = -halfTiledMapSize - halfTileSide;
            _mapMaxValue = halfTiledMapSize - halfTileSide;
        }

        /// <summary>
        /// ChunkCountX and ChunkCountZ must be set before this is called; while they are zero every
        /// position maps to chunk 0.
        /// </summary>
        public Vector2Int WorldToChunkPos(Vector3 pos)
        {
            var chunkPosX = CoordinateTransformation(pos.x, _mapMinValue, _mapMaxValue, 0f, _chunkCountX);
            var chunkPosZ = CoordinateTransformation(pos.z, _mapMinValue, _mapMaxValue, 0f, _chunkCountZ);

            return new Vector2Int(Mathf.RoundToInt(chunkPosX), Mathf.RoundToInt(chunkPosZ));
        }

        /// <summary>
        /// Rounds to the nearest tile, so x = 7.4 gives 7.4 / 5 = 1.48 and tile 1, while x = 7.6
        /// gives tile 2.
        /// </summary>
        public Vector2Int WorldToTilePos(Vector3 pos)
        {
            var tilePosX = pos.x / _tileSide;
            var tilePosZ = pos.z / _tileSide;
            return new Vector2Int(Mathf.RoundToInt(tilePosX), Mathf.RoundToInt(tilePosZ));
        }

        public Vector3 ChunkToWorldPos(Vector2Int chunkPos)
        {
            // Inverse of WorldToChunkPos, rounded to whole units. With 10 chunks (last index 9),
            // chunk 0 maps to -2502.5, which rounds to -2502.
            var x = CoordinateTransformation(chunkPos.x, 0f, _chunkCountX, _mapMinValue, _mapMaxValue);
            var z = CoordinateTransformation(chunkPos.y, 0f, _chunkCountZ, _mapMinValue, _mapMaxValue);
            return new Vector3(Mathf.RoundToInt(x), 0f, Mathf.RoundToInt(z));
        }

        /// <summary>
        /// Для того, чтобы перейти между этими координатными системами
        /// (которые различаются масштабом и смещением начала координат), мы можем пересчитать координаты для каждого объекта.
        /// Для этого мы будем выполнять шаги:
        /// 1.Сдвигать (вычитать) на начало первого диапазона;
        /// 2.Делить на длину первого диапазона, таким образом мы получаем координату от 0 до 1 в первом диапазоне;
        /// 3.Умножить на длину второго диапазона, таким образом мы получаем координату в нашем новом диапазоне (например, от 0 до 15 или – 50 до 50 и т.д.);
        /// 4.Сдвигать (прибавлять) на начало нового диапазона.
        /// </summary>
        private float CoordinateTransformation(float value, float from1, float to1, float from2, float to2)
            => (value - from1) / (to1 - from1) * (to2 - from2) + from2;
    }
}
