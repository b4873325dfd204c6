using UnityEngine;

namespace NorsaVio.WorldSpaceBattle
{
    /// <summary>
    /// Obstacle standing on a battle cell; tapping it reports that cell.
    /// </summary>
    [RequireComponent(typeof(BoxCollider))]
    public class WorldBattleObstacle : MonoBehaviour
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
