/*
 * Each frame, while _isActive, moves the object along its local forward axis by the Vertical input
 * axis × _moveSpeed × MyTime.DeltaTime; _isActive is set to true and is not changed here.
 */
using UnityEngine;

namespace NorsaVio.Gameplay.Sailing
{
    public class ShipMoving : MonoBehaviour
    {
        [SerializeField] private float _moveSpeed;
        [SerializeField] private float _turnSpeed;

        private bool _isActive = true;
        
        void Update()
        {
            Move();
        }

        private void Move()
        {
            if (!_isActive)
            {
                return;
            }
            
            var vertical = Input.GetAxis("Vertical");
            // No vertical input means no movement, so the early return skips the rest.
            if (vertical == 0)
            {
                return;
            }
            
            var dir = Vector3.forward * vertical * _moveSpeed * MyTime.DeltaTime;
            // Translate works in local space by default: vertical 1, speed 5 and delta 0.02 move
            // 0.1 units forward.
            transform.Translate(dir);
            
            var horizontal = Input.GetAxis("Horizontal");
        }
    }
}
