/*
 * Keeps the lightning zone ahead of the view. Each LateUpdate it takes the camera's yaw while
 * keeping its own x and z tilt, then places its centre along its forward from the local player, at
 * the set spawn height.
 */
using UnityEngine;
using Zenject;

namespace NorsaVio.Environment.Weather.Lightning
{
    public class OrbitLightningZone : MonoBehaviour
    {
        [Inject] private readonly Settings _settings;
        [Inject] private readonly Gameplay.OrbitCamera _camera;
        [Inject] private readonly Gameplay.LocalPlayerController _localPlayer;

        private float _halfLength;

        private void Awake()
        {
            _halfLength = transform.localScale.z * 0.5f;
        }

        private void LateUpdate()
        {
            SetRotation();
            // The position uses transform.forward, so the rotation must be set first.
            SetPosition();
        }

        private void SetRotation()
        {
            Vector3 cameraRotation = _camera.transform.eulerAngles;
            transform.rotation = Quaternion.Euler(transform.eulerAngles.x, cameraRotation.y, transform.eulerAngles.z);
        }

        private void SetPosition()
        {
            // Half the zone's z-scale is added to DistanceFromPlayer: with distance 20 and z-scale
            // 10, the centre sits 25 ahead.
            Vector3 distance = transform.forward * (_settings.DistanceFromPlayer + _halfLength);
            Vector3 spawnPosition = _localPlayer.Position + distance;
            transform.position = new Vector3(spawnPosition.x, _settings.SpawnHeight, spawnPosition.z);
        }
    }
}
