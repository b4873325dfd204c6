/*
 * Serialized auth settings: a fallback spawn point, per-platform download URLs, and the en-US
 * number format that Authorization uses to parse server numbers.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace NorsaVio.Services.Authorization
{
    [Serializable]
    public class Settings
    {
        public Vector3 SpawnPoint;
        [Header("Assembly download urls")]
        public string UrlDefault;
        public string UrlEditor;
        public string UrlWindows;
        public string UrlAndroid;
        public string UrlIos;
        public NumberFormatInfo NumberFormat = new CultureInfo("en-US").NumberFormat;
    }
}
