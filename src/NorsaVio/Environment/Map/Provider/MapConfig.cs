/*
 * Describes one map: Name is what GetMapName returns, and Map names its tile-data asset.
 */
using System;

namespace NorsaVio.Environment.Map.Provider
{
    [Serializable]
    public class MapConfig
    {
        public string Name;
        public string Map;
    }
}
