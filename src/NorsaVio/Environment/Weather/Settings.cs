/*
 * Serializable settings: a precipitation prefab and min/max ranges for precipitation periodicity
 * and lifetime.
 */
using System;
using UnityEngine;

namespace NorsaVio.Environment.Weather
{
    [Serializable]
    public class Settings
    {
        public GameObject PrefabRine;
        public Vector2 MinMaxPeriodicityPrecipitation;
        public Vector2 MinMaxLifetimePrecipitation;
    }
}
