namespace NorsaVio.MapUpdateGenerator
{
    /// <summary>
    /// One entry of the map_tiles_update list: the tile at world (position[0], position[1]) gets
    /// type "Update" (newTileName turned by newAngleRotation) or "Delete".
    /// </summary>
    public class TileData
    {
        public float[] position;
        public string type;
        public string newTileName;
        public short newAngleRotation;
    }
}
