/*
 * Launcher screen behaviour. On Awake it sets the 2D and 3D toggles from the saved battle type,
 * and wires Play to hide the panel, show a loading label and load scene index 1. Quit exits the
 * application. The two toggles are kept mutually exclusive, and every change is saved.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace NorsaVio.Launcher
{
    public class LauncherMenu : MonoBehaviour
    {
        public GameObject LauncherPanel;
        public GameObject LoadingLabel;
        public Button     PlayButton;
        public Button     QuitButton;
        public Toggle     Toggle2DMode;
        public Toggle     Toggle3DMode;

        void Awake()
        {
            // Any nonzero BattleType counts as 3D; only 0 selects 2D.
            var is3DMode = LauncherSettings.Settings.BattleType != 0;
            Toggle2DMode.isOn = !is3DMode;
            Toggle3DMode.isOn = is3DMode;

            PlayButton.onClick.AddListener(() =>
            {
                LauncherPanel.SetActive(false);
                LoadingLabel.SetActive(true);
                SceneManager.LoadScene(1);
            });

            QuitButton.onClick.AddListener(() => Application.Quit());

            Toggle2DMode.onValueChanged.AddListener(value =>
            {
                // Setting the other toggle to the opposite value keeps exactly one toggle on. For
                // example, switching 2D on turns 3D off, which fires the 3D listener. That
                // listener finds the values already opposite and changes nothing, so the pair
                // settles without looping, although UpdateSettings runs twice.
                if (Toggle3DMode.isOn == value)
                    Toggle3DMode.isOn = !value;
                UpdateSettings();
            });

            Toggle3DMode.onValueChanged.AddListener(value =>
            {
                if (Toggle2DMode.isOn == value)
                    Toggle2DMode.isOn = !value;
                UpdateSettings();
            });
        }

        /// <summary>
        /// Stores 1 when 3D is on and 0 otherwise, then saves straight away through SaveSettings.
        /// </summary>
        void UpdateSettings()
        {
            LauncherSettings.Settings.BattleType = Toggle3DMode.isOn ? 1 : 0;
            LauncherSettings.SaveSettings();
        }
    }
}
