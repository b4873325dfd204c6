/*
 * Pop-up panel of actions for another player. ShowPlayerActions fills the label, rebinds the
 * attack button to that player's Uid and activates the panel. Attacking, any application state
 * change, or a left click outside SelectorBase deactivates it. Because Show toggles the whole
 * GameObject, Update and its outside-click check run only while the panel is visible.
 */
using NorsaVio.Base.AppFSM;
using NorsaVio.Network;
using NorsaVio.Network.Requests;
using Zenject;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;


namespace NorsaVio.Gameplay
{
    public class ActionSelector : MonoBehaviour
    {
        public event Action<string> AttackPlayer;

        public RectTransform SelectorBase;

        public GameObject PlayerRing;
        public GameObject PlayerBattleRing;

        public Button PlayerBattle;
        public Button PlayerBattleAttack;

        public TMP_Text Label;

        private void Clear()
        {
            PlayerRing.gameObject.SetActive(false);
            PlayerBattleRing.gameObject.SetActive(false);
        }

        public void ShowPlayerActions(NetworkPlayerController player)
        {
            Clear();
            Label.text = player.Name;

            // Listeners are removed first so that a click attacks only the player passed last, not
            // every player shown before.
            PlayerBattleAttack.onClick.RemoveAllListeners();
            PlayerBattleAttack.onClick.AddListener(() => 
            {
                AttackPlayer?.Invoke(player.Uid);
                Show(false);
            });

            PlayerRing.gameObject.SetActive(true);
            Show(true);
        }

        private bool CheckClickInside(RectTransform rectTransform)
        {
            return RectTransformUtility.RectangleContainsScreenPoint(rectTransform, Input.mousePosition);
        }

        [Inject]
        public void Construct(ApplicationFSM applicationFsm)
        {
            // The panel starts hidden and hides again on every state change, whatever the new
            // state is.
            applicationFsm.StateChanged += (state) => Show(false);

            PlayerBattle.onClick.AddListener(() => 
            {
                PlayerBattleRing.gameObject.SetActive(true);
            });

            Show(false);
        }

        private void Show(bool show) => gameObject.SetActive(show);

        private void Update()
        {
            if (Input.GetMouseButtonDown(0) && !CheckClickInside(SelectorBase))
            {
                Show(false);
            }
        }
    }
}
