/*
 * Shows asset-loading status messages and moves the application state machine to the login state
 * when loading succeeds.
 */
using NorsaVio.Base.AppFSM;
using NorsaVio.ResourceLoading.AssetsBundle;
using TMPro;
using UnityEngine;
using Zenject;

namespace NorsaVio.UI
{
    public class LoadingPanel : MonoBehaviour
    {
        [Inject] private readonly ApplicationFSM _appFsm;
        [Inject] private readonly LoginState _loginState;

        [SerializeField] private GameObject _mainText;
        [SerializeField] private TMP_Text _progressText;

        /// <summary>
        /// The static loader events are subscribed only while the panel is enabled and removed in
        /// OnDisable, so a hidden panel neither updates its text nor triggers the login state.
        /// </summary>
        private void OnEnable()
        {
            ProgressLoadingAssets.OnSuccess += LoadingSuccess;   
            ProgressLoadingAssets.OnUpdateStatus += UpdateStatus;
        }

        private void OnDisable()
        {
            ProgressLoadingAssets.OnSuccess -= LoadingSuccess;
            ProgressLoadingAssets.OnUpdateStatus -= UpdateStatus;
        }

        private void LoadingSuccess()
        {
            _appFsm.ChangeState(_loginState);
        }

        private void UpdateStatus(string message)
        {
            // The main text is switched on with each status message, not only the first.
            _mainText.SetActive(true);
            _progressText.text = message;
        }

        public void Show(bool show)
        {
            gameObject.SetActive(show);
        }
    }
}
