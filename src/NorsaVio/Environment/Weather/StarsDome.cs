/*
 * Star dome that follows the player, spins about its local z axis like the cloud dome and
 * twinkles. Start picks a random intensity and direction; each physics step moves the intensity by
 * intensivityChangeSpeed × fixedDeltaTime, turns back at the bounds and writes baseColor scaled by
 * that intensity into _EmissionColor. The emission is read and written only when the shader name
 * contains "standard".
 */
using UnityEngine;

namespace NorsaVio.Environment.Weather
{
    public class StarsDome : SkyDome
    {
        #region F'n'P'
        [SerializeField] private float minIntensivity;
        [SerializeField] private float maxIntensivity;
        [SerializeField] private float rotationSpeed;
        [SerializeField] private float intensivityChangeSpeed;
        private float currentIntensivity;
        private bool increase;
        private Color baseColor; 
        #endregion

        #region Base Methods

        private void Start()
        {
            // Must come first: Material, used just below, is assigned in SkyDome.Start.
            base.Start();
            currentIntensivity = Random.Range(minIntensivity, maxIntensivity);
            // Integer Range excludes the upper bound, so this returns 1 or 2 and each direction
            // has even odds.
            increase = Random.Range(1, 3) >= 2;
            if (Material.shader.name.ToLower().Contains("standard"))
            {
                // Otherwise baseColor stays at its default, and the write in FixedUpdate is
                // skipped by the same shader check.
                baseColor = Material.GetColor("_EmissionColor");
            }
        }

        private void FixedUpdate()
        {
            // Keeps the dome on the player, since this method hides SkyDome.FixedUpdate.
            base.FixedUpdate();

            if (target != null)
            {
                Transform.rotation *= new Quaternion(
                    0,
                    0,
                    Mathf.Sin(rotationSpeed / 2* Time.fixedDeltaTime),
                    Mathf.Cos(rotationSpeed / 2 * Time.fixedDeltaTime)
                );
            }

            // A step can pass a bound; the direction flips once, and the next step brings the
            // value back inside. For example, min 0.5, max 1, speed 0.25 and dt 0.02 give steps of
            // 0.005, so one sweep takes 100 steps, or 2 seconds.
            if (currentIntensivity >= maxIntensivity || currentIntensivity <= minIntensivity)
            {
                increase = !increase;
            }

            if (increase)
            {
                currentIntensivity += intensivityChangeSpeed * Time.fixedDeltaTime;
            }
            else
            {
                currentIntensivity -= intensivityChangeSpeed * Time.fixedDeltaTime;
            }

            // The linear intensity is converted to gamma space before it scales the emission
            // colour.
            Color additionalColor = baseColor * Mathf.LinearToGammaSpace(currentIntensivity);

            if (Material.shader.name.ToLower().Contains("standard"))
            {
                Material.SetColor("_EmissionColor", additionalColor);
            }
        }
        #endregion
    }
}
