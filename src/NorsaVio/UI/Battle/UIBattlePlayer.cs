/*
 * A clickable battle player marker whose Init shows or hides the frozen icon and forwards button
 * clicks as Clicked.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace NorsaVio.UI.Battle
{
    [RequireComponent(typeof (Button))]
    public class UIBattlePlayer : MonoBehaviour
    {
        public GameObject FrozenIcon;
        public event Action Clicked;

        public void Init(bool frozen)
        {
            FrozenIcon.SetActive(frozen);
            GetComponent<Button>().onClick.AddListener(() => { Clicked?.Invoke(); });
        }
    }
}
