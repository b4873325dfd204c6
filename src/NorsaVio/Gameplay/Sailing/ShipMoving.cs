using UnityEngine;

namespace NorsaVio.Gameplay.Sailing
{
    /// <summary>
    /// Moves the ship forward or back from the vertical input axis.
    /// </summary>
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
            if (vertical == 0)
            {
                return;
            }
            
            // _moveSpeed is not used here, so forward speed is one unit per second times the axis
            // value.
            var dir = Vector3.forward * vertical * MyTime.DeltaTime;
            transform.Translate(dir);
            
            var horizontal = Input.GetAxis("Horizontal");
        }
    }
}
