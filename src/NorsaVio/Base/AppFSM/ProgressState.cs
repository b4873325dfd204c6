/*
 * Application state that shows the progress visualizer and hides the UI overlay; leaving hides the
 * visualizer but does not show the overlay again.
 */
using NorsaVio.Base.AppFSM;
using NorsaVio.UI;
using Zenject;

namespace NorsaVio.Base.AppFSM
{
    public class ProgressState : IAppState
    {
        [Inject] readonly ProgressVisualizerPanel _progressVisualizer;
        [Inject] readonly UIOverlay               _uiOverlay;

        public void Enter()
        {
            _uiOverlay.Show(false);
            _progressVisualizer.Show(true);
        }

        public void Exit()
        {
            _progressVisualizer.Show(false);
        }
    }
}
