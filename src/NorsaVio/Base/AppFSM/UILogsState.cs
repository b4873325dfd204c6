/*
 * Application state that toggles only the logs panel, shown on Enter and hidden on Exit, and
 * leaves every other panel as it is.
 */
using NorsaVio.UI.Chat;
using NorsaVio.Base.AppFSM;
using Zenject;

namespace NorsaVio.Base.AppFSM
{
    public class UILogsState : IAppState
    {
        [Inject] readonly LogsPanel _logsPanel;

        public void Enter()
        {
            _logsPanel.Show(true);
        }

        public void Exit()
        {
            _logsPanel.Show(false);
        }
    }
}
