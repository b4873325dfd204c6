/*
 * SpawnHeight is the zone's y, DistanceFromPlayer its offset ahead of the player, and Frequency
 * the number of strikes per second.
 */
using System;
using UnityEngine;

namespace NorsaVio.Environment.Weather.Lightning
{
    [Serializable]
    public class Settings
    {
        public float SpawnHeight;
        public float DistanceFromPlayer;
        [Space] public float Frequency;
        public GameObject LightningPrefab;
    }
}
