/*
 * Follows a target from a fixed offset each frame, facing it, and turns screen points into rays
 * through its own Camera.
 */
using UnityEngine;

namespace NorsaVio.WorldSpaceBattle
{
    /// <summary>
    /// Battle view camera: keeps a fixed offset from its target and looks at it.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public class WorldBattleCamera : MonoBehaviour
    {
        /// <summary>
        /// The default puts the camera 4 up and 4 back on z, so it looks down at 45 degrees.
        /// </summary>
        [SerializeField] private Vector3 _offset = new Vector3(0, 4, -4);

        private Camera _camera;
        private Transform _target;

        public Ray ScreenPointToRay(Vector3 point)
        {
            return _camera.ScreenPointToRay(point);
        }

        public void SetTarget(Transform target)
        {
            _target = target;
        }

        private void Awake()
        {
            _camera = GetComponent<Camera>();
        }

        private void LateUpdate()
        {
            // With no target, or a destroyed one, the camera stays where it last was.
            if (!_target)
            {
                return;
            }

            // In LateUpdate, after Update has moved the target.
            transform.position = _target.position + _offset;
            transform.rotation = Quaternion.LookRotation(_target.position - transform.position);
        }
    }
}
