using NorsaVio.Base.AppFSM;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace NorsaVio.UI.Chat
{
    /// <summary>
    /// Shows LoggingManager.ListLogs, one line per entry, as it stands when the panel opens.
    /// </summary>
    public class LogsPanel : MonoBehaviour
    {
        public TMP_Text LogsText;
        public Button CloseButton;

        [Inject]
        public void Construct(ApplicationFSM applicationFsm)
        {
            CloseButton.onClick.AddListener(() => applicationFsm.ChangeState(applicationFsm.PrevState));
        }

        public void Show(bool show)
        {
            gameObject.SetActive(show);

            if (show)
            {
                LogsText.text = string.Join("\n", LoggingManager.ListLogs);
            }
        }
    }
}
