/*
 * Holds the current and previous screen state. ChangeState records the previous state, calls Exit
 * on the old state and Enter on the new one (either may be null), then raises StateChanged.
 */
using System;

namespace NorsaVio.Base.AppFSM
{
    public class ApplicationFSM
    {
        public IAppState CurrentState { get; private set; }
        public IAppState PrevState { get; private set; }

        public event Action<IAppState> StateChanged;

        public void ChangeState(IAppState state)
        {
            PrevState = CurrentState;
            CurrentState?.Exit();
            CurrentState = state; 
            state?.Enter();
            StateChanged?.Invoke(state);
        }

        public bool EqualsState(IAppState state)
        {
            return CurrentState == state;
        }
    }
}
