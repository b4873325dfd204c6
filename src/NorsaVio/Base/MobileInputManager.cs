/*
 * Turns tap input into events while the FSM is in the gameplay or battle state. Escape raises
 * EscapePressed, and a second press within TapDelay of the previous one raises ActionTap with the
 * pointer position.
 */
using System;
using NorsaVio.Base.AppFSM;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

namespace NorsaVio.Base
{
    public class MobileInputManager : IInputSource, ITickable
    {
        [Inject]
        private readonly ApplicationFSM _applicationFsm;

        [Inject]
        private readonly GameplayState _gameplayState;

        [Inject]
        private readonly BattleState _battleState;

        private float _lastTapTime;
        private const float TapDelay = 0.3f;

        public event Action<Vector3> ActionTap;
        public event Action EscapePressed;

        private bool IsPointerOverUI()
        {
            if (EventSystem.current && (EventSystem.current.IsPointerOverGameObject() ||
                EventSystem.current.currentSelectedGameObject != null))
                return true;

            return false;
        }

        public void Tick()
        {
            if (_applicationFsm.CurrentState != _gameplayState && _applicationFsm.CurrentState != _battleState)
                return;

            if (Input.GetKeyDown(KeyCode.Escape)) EscapePressed?.Invoke();

            // Escape is checked before this, so it still fires while the pointer is over UI or a
            // UI element is selected.
            if (IsPointerOverUI())
                return;

            if (Input.GetMouseButtonDown(0))
            {
                // _lastTapTime is updated on every press. Presses at 1.0 s and 1.2 s fire (0.2 <
                // 0.3), and a third press at 1.6 s does not (0.4).
                if (Time.time - _lastTapTime < TapDelay)
                    ActionTap?.Invoke(Input.mousePosition);
                _lastTapTime = Time.time;
            }
        }
    }
}
