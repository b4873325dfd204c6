/*
 * Describes a tile change: an update kind, a new tile name and a rotation angle stored as a short.
 * UpdateType starts at 1, so a default value matches no member.
 */
using NorsaVio.Environment.Map;

namespace NorsaVio.MapUpdateGenerator
{
    public enum UpdateType
    {
        None = 1,
        Update,
        Delete
    }
}

public struct TileUpdateData
{
    public NorsaVio.MapUpdateGenerator.UpdateType UpdateType;
    public string NewNameTile;
    public short AngleRotation;
}
