/*
 * Tracks which hit and block toggles are on and limits how many may be chosen at once. Toggle
 * callbacks keep two lists in selection order, and each new choice runs a limit check. That check
 * turns older or conflicting toggles off, which runs their callbacks and removes them from the
 * lists. SetLimits lets magic or abilities loosen the hit or block rules, and Clear turns
 * everything off and restores the default limits. GetTurnData reads the first five toggles of each
 * group into a TurnData.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace NorsaVio.UI.Battle
{
    public class TurnTargetSelector : MonoBehaviour
    {
        /// <summary>
        /// The oldest selection comes first, so the limit checks drop it through First.
        /// </summary>
        private readonly LinkedList<Toggle> _selectedHits = new LinkedList<Toggle>();
        private readonly LinkedList<Toggle> _selectedBlocks = new LinkedList<Toggle>();

        public Toggle[] LeftHandTargets;
        public Toggle[] RightHandTargets;
        public Toggle[] LeftHandBlock;
        public Toggle[] RightHandBlock;
        public RectTransform RectTransform;

        private bool _disableHitLimit;
        private bool _disableBlockLimit;

        private void Start()
        {
            // The public RectTransform field is overwritten here with this object's own transform.
            RectTransform = transform as RectTransform;
            foreach (var toggle in LeftHandTargets)
            {
                // Each iteration captures its own toggle, so the callback knows which toggle
                // changed.
                toggle.onValueChanged.AddListener((value) => OnHitToggleSwitched(toggle, value));
            }

            foreach (var toggle in RightHandTargets)
            {
                toggle.onValueChanged.AddListener((value) => OnHitToggleSwitched(toggle, value));
            }

            foreach (var toggle in LeftHandBlock)
            {
                toggle.onValueChanged.AddListener((value) => OnBlockToggleSwitched(toggle, value));
            }

            foreach (var toggle in RightHandBlock)
            {
                toggle.onValueChanged.AddListener((value) => OnBlockToggleSwitched(toggle, value));
            }
        }

        private void OnHitToggleSwitched(Toggle toggle, bool state)
        {
            if (state)
            {
                _selectedHits.AddLast(toggle);
                OnHitSelected();
            }
            else
            {
                _selectedHits.Remove(toggle);
            }
        }

        private void OnBlockToggleSwitched(Toggle toggle, bool state)
        {
            if (state)
            {
                _selectedBlocks.AddLast(toggle);
                OnBlockSelected();
            }
            else
            {
                _selectedBlocks.Remove(toggle);
            }
        }

        private void OnHitSelected()
        {
            if (_disableHitLimit)
            {
                // Loosened rule: up to four hits are allowed, and blocks are cleared once more
                // than three hits and more than one block are on.
                if (_selectedHits.Count > 3 && _selectedBlocks.Count > 1)
                {
                    // ToArray copies the list first, because turning a toggle off removes it from
                    // _selectedBlocks through its callback.
                    foreach (var selectedBlock in _selectedBlocks.ToArray()) { selectedBlock.isOn = false; }
                }

                if (_selectedHits.Count > 4)
                {
                    _selectedHits.First().isOn = false;
                }
            }
            else
            {
                // Default rule: a second hit clears all blocks, as does any hit while three blocks
                // are on, and a third hit drops the oldest one, e.g. hits A, B, C leave B and C
                // with no blocks.
                if (_selectedHits.Count > 1 || _selectedBlocks.Count > 2)
                {
                    foreach (var selectedBlock in _selectedBlocks.ToArray()) { selectedBlock.isOn = false; }
                }

                if (_selectedHits.Count > 2)
                {
                    _selectedHits.First().isOn = false;
                }
            }
        }

        private void OnBlockSelected()
        {
            if (_disableBlockLimit)
            {
                // Loosened rule: hits are cleared only once more than three blocks and more than
                // one hit are on.
                if (_selectedBlocks.Count > 3 && _selectedHits.Count > 1)
                {
                    foreach (var selectedHit in _selectedHits.ToArray()) { selectedHit.isOn = false; }
                }

                if (_selectedBlocks.Count > 4)
                {
                    _selectedBlocks.First().isOn = false;
                }
            }
            else
            {
                // Default rule: a third block, or any block while two or more hits are on, clears
                // all hits; the oldest block is dropped only past four.
                if (_selectedBlocks.Count > 2 || _selectedHits.Count > 1)
                {
                    foreach (var selectedHit in _selectedHits.ToArray()) { selectedHit.isOn = false; }
                }

                if (_selectedBlocks.Count > 4)
                {
                    _selectedBlocks.First().isOn = false;
                }
            }
        }

        public void Show(bool show)
        {
            gameObject.SetActive(show);
        }

        public void SetLimits(bool disableHitLimit, bool disableBlockLimit)
        {
            _disableHitLimit = disableHitLimit;
            _disableBlockLimit = disableBlockLimit;
        }

        public void Clear()
        {
            // The lists are emptied first, so the Remove calls made by the toggle callbacks below
            // find nothing; the limits return to default at the end.
            _selectedHits.Clear();
            _selectedBlocks.Clear();
            foreach (var toggle in LeftHandTargets)
            {
                toggle.isOn = false;
            }
            foreach (var toggle in RightHandTargets)
            {
                toggle.isOn = false;
            }
            foreach (var toggle in LeftHandBlock)
            {
                toggle.isOn = false;
            }
            foreach (var toggle in RightHandBlock)
            {
                toggle.isOn = false;
            }
            SetLimits(false, false);
        }

        public TurnData GetTurnData()
        {
            // Reads exactly five toggles per group, so each group needs at least five, and toggles
            // past index 4 are ignored.
            var leftHit = new bool[5];
            for (var i = 0; i < 5; i++)
            {
                leftHit[i] = LeftHandTargets[i].isOn;
            }

            var rightHit = new bool[5];
            for (var i = 0; i < 5; i++)
            {
                rightHit[i] = RightHandTargets[i].isOn;
            }

            var leftBlock = new bool[5];
            for (var i = 0; i < 5; i++)
            {
                leftBlock[i] = LeftHandBlock[i].isOn;
            }

            var rightBlock = new bool[5];
            for (var i = 0; i < 5; i++)
            {
                rightBlock[i] = RightHandBlock[i].isOn;
            }

            return new TurnData(leftHit, rightHit, leftBlock, rightBlock);
        }
    }
}
