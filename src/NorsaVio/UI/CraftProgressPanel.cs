/*
 * Counts a timer down once per frame, shows the remaining whole seconds under a fixed title, and
 * hides its own object once the count reaches zero.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace NorsaVio.UI
{
    public class CraftProgressPanel : MonoBehaviour
    {
        public Image Progress;
        public TMP_Text Title;

        /// <summary>
        /// Seconds left; set by SetTimer and lowered every frame while active, so a value left at
        /// or below zero hides the panel on its first Update.
        /// </summary>
        private float _time;

        private void OnEnable()
        {
            Progress.fillAmount = 0;
        }

        public void SetTimer(float timer)
        {
            _time = timer;
        }
        
        private void UpdateProgress()
        {
            // The cast truncates, so 2.7 seconds left shows as 2.
            Title.text = $"СБОР РЕСУРСОВ...\n{(int) _time}";

            if (_time <= 0)
            {
                Show(false);
            }
        }

        private void Update()
        {
            _time -= MyTime.DeltaTime;
            UpdateProgress();
        }

        public void Show(bool show)
        {
            gameObject.SetActive(show);
        }
    }
}
