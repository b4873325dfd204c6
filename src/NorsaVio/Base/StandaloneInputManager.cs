/*
 * Desktop input source that acts only while the FSM is in the gameplay or battle state. It raises
 * EscapePressed on the Escape key, and raises ActionTap with the mouse position on each
 * left-button press that is not over UI.
 */
using System;
using NorsaVio.Base.AppFSM;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

namespace NorsaVio.Base
{
    public class StandaloneInputManager : IInputSource, ITickable
    {
        [Inject]
        private readonly ApplicationFSM _applicationFsm;
        [Inject]
        private readonly GameplayState _gameplayState;
        [Inject]
        private readonly BattleState _battleState;
        public event Action<Vector3> ActionTap;
        public event Action EscapePressed;
        
        public void Tick()
        {
            if (_applicationFsm.CurrentState != _gameplayState && _applicationFsm.CurrentState != _battleState)
                return;

            if (Input.GetKeyDown(KeyCode.Escape))
                EscapePressed?.Invoke();

            // Escape is handled before this check, so it works even when the pointer is over a UI
            // element.
            if (EventSystem.current && EventSystem.current.IsPointerOverGameObject())
                return;

            if (Input.GetMouseButtonDown(0))
                ActionTap?.Invoke(Input.mousePosition);
        }
    }
}
