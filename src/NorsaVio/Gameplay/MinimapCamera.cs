/*
 * Keeps the minimap camera 30 units above the local player and the arrow 20 above. The arrow is
 * rotated about its local z by the negative of the player's yaw. Before a character exists, the
 * player reports the origin and world forward.
 */
using NorsaVio.Gameplay;
using UnityEngine;
using Zenject;

namespace NorsaVio.Gameplay
{
    public class MinimapCamera : MonoBehaviour
    {
        [SerializeField] private Transform _arrow;
        [Inject] private readonly LocalPlayerController _player;
        
        private void Update()
        {
            transform.position = _player.Position + Vector3.up * 30;
            _arrow.transform.position = _player.Position + Vector3.up * 20;
            // For example, facing +x gives a yaw of 90, so the arrow's z becomes -90.
            var angle = Quaternion.LookRotation(_player.Forward).eulerAngles;
            _arrow.localEulerAngles = new Vector3(0, 0, -angle.y);
        }
    }
}
