using UnityEngine;

namespace NorsaVio.WorldSpaceBattle
{
    /// <summary>
    /// Move marker placed on a free cell; tapping it moves there.
    /// </summary>
    [RequireComponent(typeof(BoxCollider))]
    public class CellMarker : MonoBehaviour
    {
        #region Properties
        public Vector2Int Point { get; private set; }
        #endregion

        #region Methods
        public void Init(Vector2Int point)
        {
            Point = point;
        }
        #endregion
    }
}
