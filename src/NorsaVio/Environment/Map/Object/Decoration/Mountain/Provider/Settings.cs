/*
 * Serializable holder for the mountain prefabs that MountainsProvider indexes by subtype.
 */
using System;
using UnityEngine;

namespace NorsaVio.Environment.Map.Object.Decoration.Mountain.Provider
{
    [Serializable]
    public class Settings
    {
        public Mountain[] mounbtainPrefabs;
    }
}
