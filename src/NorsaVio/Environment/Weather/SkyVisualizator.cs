/*
 * Drives sky and lighting from world time and weather. On each TimeOfWorld TimeChanged event the
 * day state is remapped through winter and summer day-length curves blended by season, then sets
 * sun colour, ambient light, sun and moon intensity, the opposed sun and moon angles, the day or
 * night skybox, the star and cloud fade and the moon's phase. SetStorm, called by WeatherManager,
 * blends a separate weather skybox between day and storm and darkens cloud emission. Visualisate
 * reads that weather skybox whenever the state is daytime.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace NorsaVio.Environment.Weather
{
    public class SkyVisualizator : MonoBehaviour
    {
        #region F'n'P'
        [SerializeField] private AnimationCurve moonMounthIntensity;
        [SerializeField] private AnimationCurve sunDayIntensity;
        [SerializeField] private AnimationCurve summerDayLength;
        [SerializeField] private AnimationCurve winterDayLength;
        [SerializeField] private AnimationCurve seasonPhase;
        [SerializeField] private Gradient sunLightGradient;
        [SerializeField] private Gradient ambientLightGradient;
        [SerializeField] private Material daySkybox;
        [SerializeField] private Material nightSkybox;
        [SerializeField] private Material stormSkybox;
        float storm;
        Material weatherSkybox;
        [SerializeField] private MoonDome moon;
        [SerializeField] private List<SkyDome> stars;
        [SerializeField] private List<SkyDome> clouds;
        [SerializeField] private Light sunLight;
        [SerializeField] private Light moonLight;
        Transform sunLightTransform;
        Transform moonLightTransform;
        [Inject]
        private readonly NorsaVio.Environment.Weather.TimeDay.TimeOfWorld _time;
        #endregion

        #region Base Methods

        private void Start()
        {
            sunLightTransform = sunLight.transform;
            moonLightTransform = moonLight.transform;
            _time.TimeChanged += Visualisate;

            // A copy, so the Lerp in SetStorm changes this material and never the daySkybox asset.
            weatherSkybox = new Material(daySkybox);
            // Has to follow the line above, since SetStorm writes into weatherSkybox; 0 leaves it
            // at day values and cloud emission gray.
            SetStorm(0);

            // Another separate copy, which Visualisate overwrites each event from weatherSkybox or
            // nightSkybox.
            RenderSettings.skybox = new Material(daySkybox);
        }
        #endregion

        #region F'n'P' - Logic methods

        private void Visualisate(float state, DateTime date)
        {
            // Season weight is seasonPhase at day-of-year over 365; for example, 1 January gives
            // about 0.003, and a curve value of 0 uses the winter curve only and 1 the summer
            // curve.
            state = Mathf.Lerp(winterDayLength.Evaluate(state), summerDayLength.Evaluate(state), seasonPhase.Evaluate(date.DayOfYear / 365f) );

            sunLight.color = sunLightGradient.Evaluate(state);
            RenderSettings.ambientLight = ambientLightGradient.Evaluate(state);

            sunLight.intensity = sunDayIntensity.Evaluate(state);
            // Moon brightness follows the fraction of the month elapsed: day 15 of a 30-day month
            // samples the curve at 0.5.
            moonLight.intensity = moonMounthIntensity.Evaluate((float)date.Day / DateTime.DaysInMonth(date.Year, date.Month));

            // The sun angle is 360·state − 90 degrees and the moon's is 180 degrees further on; at
            // state 0.5 they are 90 and 270.
            float sunAngle = (360f * state - 90) * Mathf.Deg2Rad;
            float moonAngle = (360f * state + 90) * Mathf.Deg2Rad;
            // (sin(a/2), 0, 0, cos(a/2)) is a rotation by a about the x axis.
            sunLightTransform.rotation = new Quaternion(Mathf.Sin(sunAngle / 2), 0, 0, Mathf.Cos(sunAngle / 2));
            moonLightTransform.rotation = new Quaternion(Mathf.Sin(moonAngle / 2), 0, 0, Mathf.Cos(moonAngle / 2));
            moon.Transform.rotation = moonLightTransform.rotation;


            // The t is 0 or 1, so this is a hard switch: strictly between 0.2 and 0.8 copies the
            // weather skybox, otherwise the night one.
            RenderSettings.skybox.Lerp(weatherSkybox, nightSkybox, (state > 0.2f && state < 0.8f ? 0 : 1));
            // The same daytime window picks which light counts as the sun.
            RenderSettings.sun = (state > 0.2f && state < 0.8f ? sunLight : moonLight);
            // Recomputes environment lighting from the skybox just changed.
            DynamicGI.UpdateEnvironment();


            foreach(var star in stars)
            {
                if (star.Material != null)
                {
                    // Stars fade in as the sun curve falls, with alpha 1 − sun intensity; the null
                    // check covers domes whose Start has not yet set Material.
                    star.Material.color = new Color(1, 1, 1, 1 - sunDayIntensity.Evaluate(state));
                }
            }

            foreach (var cloud in clouds)
            {
                if (cloud.Material != null)
                {
                    // Clouds do the opposite and take the sun intensity as alpha.
                    cloud.Material.color = new Color(1, 1, 1, sunDayIntensity.Evaluate(state));
                }
            }

            // The moon receives the remapped state, so its 0.3 threshold applies to that value.
            moon.SetMounDay(state, date.Day, DateTime.DaysInMonth(date.Year, date.Month));
        }

        public void SetStorm(float state)
        {
            // state 0 is full day skybox and 1 full storm skybox.
            weatherSkybox.Lerp(daySkybox, stormSkybox, state);
            foreach (var cloud in clouds)
            {
                if (cloud.Material != null)
                {
                    // Only materials whose shader name contains "standard", ignoring case, get
                    // emission, fading from gray at 0 to black at 1.
                    if (cloud.Material.shader.name.ToLower().Contains("standard"))
                    {
                        cloud.Material.SetColor("_EmissionColor", Color.Lerp(Color.gray, new Color(0,0,0), state));
                    }
                }
            }
            storm = state;
        }
        #endregion
    }
}
