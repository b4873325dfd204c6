/*
 * Application settings that the static constructor loads once, by parsing the app_config text
 * resource as JSON into Config.
 */
using System;
using UnityEngine;

namespace NorsaVio.Launcher
{
    [Serializable]
    public class AppConfig
    {
        public string Host;
        public string Key;
        public bool   DisableBattle;
        public bool   DisableBag;
        public bool   DisableMagic;
        public bool   DisableScan;
        public bool   DisableHealBtn;

        /// <summary>
        /// This field is filled the first time the type is used; if app_config cannot be loaded,
        /// that step throws.
        /// </summary>
        public static AppConfig Config;

        static AppConfig()
        {
            var configAsset = Resources.Load<TextAsset>("app_config");
            Config = JsonUtility.FromJson<AppConfig>(configAsset.text);
        }
    }
}
