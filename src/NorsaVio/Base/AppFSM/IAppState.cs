/*
 * Contract for application states, each with an Enter step and an Exit step.
 */
namespace NorsaVio.Base.AppFSM
{
    public interface IAppState
    {
        void Enter();
        void Exit();
    }
}
