/*
 * A clickable grid cell that reports its own column and row when pressed and exposes its rect size
 * and anchored position for layout.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace NorsaVio.UI.Battle
{
    [RequireComponent(typeof(Image), typeof(Button))]
    public class UIHexGridCell : MonoBehaviour
    {
        #region Properties
        public Vector2Int Point { get; private set; }

        public Vector2 Size
        {
            get => (transform as RectTransform).sizeDelta;
        }

        public Vector2 Position
        {
            get => (transform as RectTransform).anchoredPosition;
            set => (transform as RectTransform).anchoredPosition = value;
        }
        #endregion

        public event Action<Vector2Int> Clicked;

        #region Methods
        /// <summary>
        /// Each call adds another click listener, so calling Init twice raises Clicked twice per
        /// click. The handler reads Point at click time.
        /// </summary>
        public void Init(Vector2Int point)
        {
            Point = point;
            GetComponent<Button>().onClick.AddListener(() =>
            {
                Clicked?.Invoke(Point);
            });
        }
        #endregion
    }
}
