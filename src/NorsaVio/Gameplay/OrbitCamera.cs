/*
 * Camera that orbits the local player's character around a pivot 1.75 units above its position.
 * Each LateUpdate first calls Fix, which puts the camera along fromTargetDirection at
 * CurrentDistance, pulled in in front of anything the ray hits except the player's own colliders.
 * Only while ApplicationFSM is in GameplayState do right-drag and one-finger drag rotate, and
 * scroll or a two-finger pinch zoom. Rotate updates the direction and Zoom the clamped distance,
 * and Fix applies both on the next frame.
 */
using System;
using System.Linq;
using NorsaVio.Base.AppFSM;
using UnityEngine;
using Zenject;

namespace NorsaVio.Gameplay
{
    [RequireComponent(typeof(Camera))]
    public class OrbitCamera : MonoBehaviour
    {
        [SerializeField] private float zoomSpeed = 10;
        [SerializeField] private float roatationSpeed = 2;
        /// <summary>
        /// Pitch limits in degrees, counted from normalPitch, which Start sets to 0.
        /// </summary>
        [SerializeField] private float maxPitch = 30;
        [SerializeField] private float minPitch = -30;
        [SerializeField] private float minDistance = 2;
        [SerializeField] private float maxDistance = 10;

        [Inject] private readonly LocalPlayerController _player;
        [Inject] private readonly ApplicationFSM _applicationFsm;
        [Inject] private readonly GameplayState _gameplayState;

        public event Action DistanceChanged;

        private float normalPitch;
        private float currentPitch;
        private float currentDistance;
        private Camera _camera;
        private Vector3 fromTargetDirection;

        private Transform cameraTransorm;
        private Transform CameraTransform
        {
            get
            {
                if (cameraTransorm == null)
                {
                    cameraTransorm = transform;
                }
                return cameraTransorm;
            }
        }

        private Collider[] targetColliders;
        private Collider[] TargetColliders
        {
            get
            {
                if (targetColliders == null)
                {
                    // Collected once on first use from the controller at that moment; later
                    // changes to the character's colliders are not seen.
                    targetColliders = _player.CharacterController.GetComponentsInChildren<Collider>();
                }
                return targetColliders;
            }
        }


        /// <summary>
        /// Orbit pivot: 1.75 units above the character, or the world origin when no controller
        /// exists.
        /// </summary>
        private Vector3 TargetPosition
        {
            get
            {
                if (_player.CharacterController != null)
                {
                    if (characterTransform == null)
                    {
                        characterTransform = _player.CharacterController.transform;
                    }

                    return characterTransform.position + Vector3.up * 1.75f;
                }

                return Vector3.zero;
            }
        }
        public float MinDistance => minDistance;

        public float MaxDistance => maxDistance;

        public float CurrentDistance
        {
            get => currentDistance;
            set
            {
                // Clamped into [MinDistance, MaxDistance]: with 2 and 10, setting 12 stores 10;
                // DistanceChanged fires on every set, even when the value is unchanged.
                currentDistance = Mathf.Clamp(value, MinDistance, MaxDistance);
                DistanceChanged?.Invoke();
            }
        }

        public Ray ScreenPointToRay(Vector2 point)
        {
            return _camera.ScreenPointToRay(point);
        }

        public void Rotate(Vector2 direction)
        {
            // Only the direction counts: (0.3, 0) becomes (1, 0) and turns by roatationSpeed ×
            // deltaTime degrees; a zero vector stays zero and does nothing.
            direction = direction.normalized;

            //ГОРИЗОНТАЛЬ
            Quaternion rot = Quaternion.identity;

            float angle = direction.x * roatationSpeed * Time.deltaTime;
            rot = Quaternion.AngleAxis(angle, Vector3.up);
            // Yaw about world up through the pivot; moving the offset and the orientation by the
            // same rotation keeps the camera's view of the target unchanged.
            CameraTransform.position = rot * (CameraTransform.position - TargetPosition) + TargetPosition;
            CameraTransform.rotation = rot * CameraTransform.rotation;

            //ВЕРТИАКАЛЬ
            angle = direction.y * roatationSpeed * Time.deltaTime;

            // A pitch step is all or nothing; with limits of −30 and 30, at 29.9 a step of 0.2 is
            // rejected whole.
            if (currentPitch + angle > normalPitch + minPitch && currentPitch + angle < normalPitch + maxPitch)
            {
                // Tilting about the camera's own right axis swings it over or under the pivot.
                rot = Quaternion.AngleAxis(angle, CameraTransform.right);
                CameraTransform.position = rot * (CameraTransform.position - TargetPosition) + TargetPosition;
                CameraTransform.rotation = rot * CameraTransform.rotation;

                currentPitch += angle;
            }

            // Stored for Fix, which rebuilds the position from it each frame.
            fromTargetDirection = (CameraTransform.position - TargetPosition).normalized;
        }

        public void Zoom(Vector2 direction)
        {
            direction = direction.normalized;
            // Only the y part matters: positive scroll increases the distance, by zoomSpeed ×
            // deltaTime per call, for example 10 × 0.02 = 0.2.
            CurrentDistance += direction.y * Time.deltaTime * zoomSpeed;
        }

        private void Fix()
        {
            // This local copy is shortened by hits; CurrentDistance itself is kept, so the camera
            // goes back out once the obstacle is gone.
            float currentDistance = CurrentDistance;
            // Casts from the pivot outward up to maxDistance; hits on the player's own colliders
            // are skipped.
            RaycastHit[] ray = Physics.RaycastAll(TargetPosition, fromTargetDirection, maxDistance);
            foreach (RaycastHit rh in ray)
            {
                if (TargetColliders.Any(targetCollider => targetCollider == rh.collider))
                {
                    continue;
                }
                if ((rh.point - TargetPosition).magnitude < CurrentDistance)
                {
                    // A hit nearer than the wanted distance pulls the camera to 80% of that hit's
                    // distance, and the nearest such hit wins: a wall at 5 with distance 8 gives
                    // 4.
                    float dist = ((rh.point - TargetPosition) * 0.8f).magnitude;
                    if (dist < currentDistance)
                    {
                        currentDistance = dist;
                    }
                }
            }
            CameraTransform.position = TargetPosition + fromTargetDirection * currentDistance;
        }

        private void Awake()
        {
            _camera = GetComponent<Camera>();
        }

        void Start()
        {
            normalPitch = 0;
            CurrentDistance = (CameraTransform.position - TargetPosition).magnitude;
            fromTargetDirection = (CameraTransform.position - TargetPosition).normalized;
        }

        private Touch[] prevTouches;
        private Transform characterTransform;
        void LateUpdate()
        {
            // Runs before the state check, so the camera keeps following and avoiding walls
            // outside gameplay too.
            Fix();
            if(_applicationFsm.CurrentState != _gameplayState)
            {
                return;
            }

            if (Input.GetMouseButton(1))
            {
                Rotate(new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y")));
            }

            if (Input.mouseScrollDelta != Vector2.zero)
            {
                Zoom(Input.mouseScrollDelta);
            }

            if (Input.touchCount == 1)
            {
                // The touch delta is divided by the screen diagonal, then Rotate normalizes it to
                // a direction.
                Rotate(Input.touches[0].deltaPosition / Mathf.Sqrt(Mathf.Pow(Screen.width, 2) + Mathf.Pow(Screen.height, 2)));
            }
            if (Input.touchCount == 2 && prevTouches != null && prevTouches.Length == 2)
            {
                // Pinch: current finger spacing minus last frame's, over the screen diagonal;
                // spreading the fingers gives positive y and increases the distance.
                Zoom(new Vector2(0f, (Input.touches[1].position - Input.touches[0].position).magnitude - (prevTouches[0].position - prevTouches[1].position).magnitude) / Mathf.Sqrt(Mathf.Pow(Screen.width, 2) + Mathf.Pow(Screen.height, 2)));
            }

            // Kept for the next frame's pinch; the zoom needs two touches in both frames.
            prevTouches = Input.touches;
        }
    }
}
