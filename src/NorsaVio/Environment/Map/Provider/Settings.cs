/*
 * Holds the map list that ChangeMap indexes by number, and the base view radius in tiles that
 * ViewRangeMult scales.
 */
using System;

namespace NorsaVio.Environment.Map.Provider
{
    [Serializable]
    public class Settings
    {
        public MapConfig[] Maps;
        public int RangeTiles = 15;
    }
}
