/*
 * Persists launcher settings as JSON in PlayerPrefs under the key app_settings. The static
 * constructor writes a default entry on the first run, then always reloads Settings from the
 * stored string.
 */
using System;
using UnityEngine;

namespace NorsaVio.Launcher
{
    [Serializable]
    public class LauncherSettings
    {
        const string SettingsToken = "app_settings";

        public int BattleType;

        public static LauncherSettings Settings { get; private set; }

        static LauncherSettings()
        {
            // Writing the defaults first makes sure the key exists, so the load below also works
            // on the first run, with BattleType set to 0.
            if (!PlayerPrefs.HasKey(SettingsToken))
            {
                Settings = new LauncherSettings();
                SaveSettings();
            }

            Settings = JsonUtility.FromJson<LauncherSettings>(PlayerPrefs.GetString(SettingsToken));
        }

        public static void SaveSettings()
        {
            PlayerPrefs.SetString(SettingsToken, JsonUtility.ToJson(Settings));
        }
    }
}
