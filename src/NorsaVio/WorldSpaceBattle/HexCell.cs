using UnityEngine;

namespace NorsaVio.WorldSpaceBattle
{
    /// <summary>
    /// A world-space hex cell of the battle grid, found by taps through its collider.
    /// </summary>
    [RequireComponent(typeof(BoxCollider))]
    public class HexCell : MonoBehaviour
    {
        #region Properties
        public Vector2Int Point { get; private set; }

        /// <summary>
        /// Footprint on the ground (x, z), one unit per unit of scale.
        /// </summary>
        public Vector2 Size
        {
            get => new Vector2(transform.localScale.x, transform.localScale.z);
        }
        #endregion

        #region Methods
        public void Init(Vector2Int point)
        {
            Point = point;
        }
        #endregion
    }
}
