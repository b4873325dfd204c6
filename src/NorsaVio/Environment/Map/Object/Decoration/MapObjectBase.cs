/*
 * Base for map decorations that show or hide themselves by switching their whole GameObject on or
 * off.
 */
using UnityEngine;

namespace NorsaVio.Environment.Map.Object.Decoration
{
    public class MapObjectBase : MonoBehaviour
    {
        [SerializeField] private float VisibilityDistance = 80f;

        /// <summary>
        /// Inclusive test: with the default 80, an object exactly 80 units away stays shown, while
        /// one 80.1 away is hidden.
        /// </summary>
        public void TrySwitchVisibility(Vector3 playerPosition)
        {
            Show(Vector3.Distance(transform.position, playerPosition) <= VisibilityDistance);
        }

        public void Show(bool state)
        {
            gameObject.SetActive(state);
        }
    }
}
