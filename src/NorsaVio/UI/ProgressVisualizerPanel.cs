/*
 * Fills a progress image over a given duration, raises ScanCompleted when it is full and returns
 * the state machine to gameplay; a left mouse press returns to gameplay early without the event.
 */
using System;
using NorsaVio.Base.AppFSM;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace NorsaVio.UI
{
    public class ProgressVisualizerPanel : MonoBehaviour
    {
        public Image Progress;
        public TMP_Text Title;

        [Inject] private readonly ApplicationFSM _applicationFsm;
        [Inject] private readonly GameplayState _gameplayState;
        
        /// <summary>
        /// Starts negative, so no progress runs until StartProgress supplies a positive duration.
        /// </summary>
        private float _time = -1f;

        public event Action ScanCompleted;

        private void OnEnable()
        {
            Progress.fillAmount = 0f;
        }

        private void UpdateProgress(float value)
        {
            Progress.fillAmount += value;

            if (Progress.fillAmount >= 1f)
            {
                ScanCompleted?.Invoke();
                StopScan();
            }
        }
        
        public void StartProgress(string title, float time)
        {
            Title.text = title;
            _time = time;
        }

        private void Update()
        {
            if (_time > 0)
            {
                // Each frame adds its share of the duration: with a time of 5 seconds and frames
                // of 0.02 seconds, 0.004 is added, filling in about 250 frames.
                UpdateProgress((1f / _time) * MyTime.DeltaTime);
            }

            if (Input.GetMouseButtonDown(0))
            {
                StopScan();
            }
        }

        private void StopScan()
        {
            _applicationFsm.ChangeState(_gameplayState);
        }
        
        public void Show(bool show)
        {
            gameObject.SetActive(show);
        }
    }
}
