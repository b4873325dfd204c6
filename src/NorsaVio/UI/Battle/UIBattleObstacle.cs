/*
 * A clickable image on the battle screen that raises Clicked when its button is pressed and is
 * positioned by setting its anchored position.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace NorsaVio.UI.Battle
{
    [RequireComponent(typeof(Button), typeof(RawImage))]
    public class UIBattleObstacle : MonoBehaviour
    {
        public event Action Clicked;

        public Vector2 Position { set => (transform as RectTransform).anchoredPosition = value; }

        private void Awake()
        {
            GetComponent<Button>().onClick.AddListener(() => { Clicked?.Invoke(); });
        }
    }
}
