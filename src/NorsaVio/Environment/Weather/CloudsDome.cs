/*
 * Sky dome that follows the player through SkyDome and also spins about its local z axis by
 * rotationSpeed radians per second of physics time.
 */
using UnityEngine;

namespace NorsaVio.Environment.Weather
{
    public class CloudsDome : SkyDome
    {
        #region F'n'P'
        [SerializeField] private float rotationSpeed;
        #endregion

        #region Base Methods

        private void FixedUpdate()
        {
            // SkyDome.FixedUpdate is hidden, not overridden, so this explicit call is what keeps
            // the dome on the player.
            base.FixedUpdate();

            if (target != null)
            {
                // (0, 0, sin(θ/2), cos(θ/2)) is a turn of θ about z, with θ = rotationSpeed ×
                // fixedDeltaTime.
                Transform.rotation *= new Quaternion(
                    0,
                    0,
                    Mathf.Sin(rotationSpeed / 2* Time.fixedDeltaTime),
                    Mathf.Cos(rotationSpeed / 2 * Time.fixedDeltaTime)
                );
            }
        }
        #endregion
    }
}
