/*
 * A two-state toggle on a Button: each press flips the state, swaps the icon and raises
 * StateChanged. SetEnabled turns the button on or off and tints the image red while it is off. The
 * state starts false.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace NorsaVio.UI.Components
{
    [RequireComponent(typeof(Button))]
    public class UISwitch : MonoBehaviour
    {
        public Image TargetImage;
        public Sprite TrueStateIcon;
        public Sprite FalseStateIcon;
        
        public event Action<bool> StateChanged;

        private bool _state;
        private Color _normalColor;

        private void Awake()
        {
            GetComponent<Button>().onClick.AddListener(ChangeState);
            // The colour is captured before any SetEnabled call, so re-enabling restores it.
            _normalColor = TargetImage.color;
        }

        private void ChangeState()
        {
            _state = !_state;
            TargetImage.sprite = _state ? TrueStateIcon : FalseStateIcon;
            StateChanged?.Invoke(_state);
        }

        /// <summary>
        /// Changes the state only when it differs from the argument.
        /// </summary>
        public void SetState(bool state)
        {
            // Goes through ChangeState, so a programmatic change also swaps the icon and raises
            // StateChanged.
            if (_state != state)
            {
                ChangeState();
            }
        }

        public void SetEnabled(bool state)
        {
            GetComponent<Button>().enabled = state;
            TargetImage.color = state ? _normalColor : Color.red;
        }
    }
}
