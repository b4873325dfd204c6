namespace NorsaVio.MapUpdateGenerator
{
    /// <summary>
    /// Hands the tile deletions met while streaming the map to the UpdateMapObjects tool, when one
    /// is registered. In a normal run none is, and deletions are ignored here.
    /// </summary>
    public static class ManagerUpdateMap
    {
        public static UpdateMapObjects UpdateMapObjects;

        public static void DeleteObject(float x, float z)
        {
            if (UpdateMapObjects)
            {
                UpdateMapObjects.DeleteByTilePosition(x, z);
            }
        }
    }
}
