/*
 * Scales a light through the day: the intensity found at Start becomes the base, and each
 * TimeOfWorld TimeChanged event sets it to that base times dayLightIntensity sampled at the day
 * state.
 */
using System;
using UnityEngine;
using Zenject;

namespace NorsaVio.Environment.Weather
{
    public class LampLight : MonoBehaviour
    {
        #region F'n'P'
        [Inject]
        private readonly NorsaVio.Environment.Weather.TimeDay.TimeOfWorld _time;
        [SerializeField] private Light light;
        [SerializeField] private AnimationCurve dayLightIntensity;
        private float baseIntensity;
        #endregion

        #region Base Methods

        private void Start()
        {
            // Read once, so each event scales the authored intensity and not the previous result.
            baseIntensity = light.intensity;
            _time.TimeChanged += Visualisate;
        }
        #endregion

        #region F'n'P' - Logic methods

        private void Visualisate(float state, DateTime date)
        {
            // A curve value of 1 restores the base intensity and 0 turns the light off.
            light.intensity = baseIntensity * dayLightIntensity.Evaluate(state);
        }
        #endregion
    }
}
