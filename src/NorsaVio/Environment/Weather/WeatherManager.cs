/*
 * Chooses each in-game day whether and when it rains and fades weather effects in and out.
 * TimeOfWorld's TimeChanged drives TimeChange, which rolls a rain window as fractions of the day,
 * stores it and its date in PlayerPrefs so a restart on the same day reuses it, and calls
 * SetWeather at the window's edges. SetWeather keeps one coroutine at a time, ramping the new
 * particle effect up and the old one down over the given seconds while blending SkyVisualizator's
 * storm level, and records the new weather at the end. TimeChange only requests Rain or Sunny.
 */
using System;
using System.Collections;
using NorsaVio.Gameplay;
using NorsaVio.Environment.Weather.TimeDay;
using UnityEngine;
using Zenject;

namespace NorsaVio.Environment.Weather
{
    [RequireComponent(typeof(AudioSource))]
    public class WeatherManager : MonoBehaviour
    {
        #region F'n'P'
        [Inject] private readonly LocalPlayerController _localPlayer;
        [Inject] private readonly Settings _settings;

        [Inject]
        private readonly SkyVisualizator skyVisualizator;

        [Inject]
        private readonly TimeOfWorld _time;

        /// <summary>
        /// Compared against a roll of 1 to 99, so 5 gives rain on 5 of 99 outcomes, about 5%.
        /// </summary>
        [SerializeField] private int rainProbability = 5;
        
        [SerializeField] private ParticleSystem rainEffect;
        [SerializeField] private ParticleSystem showEffect;
        /// <summary>
        /// Hours; divided by 24 to become a fraction of the day, so 3 gives a window of 0.125.
        /// </summary>
        [SerializeField] private float maxRainDuration = 3f;

        private ParticleSystem currentEffect;
        private Weather currentWeather;
        private Coroutine weatherChanging;
        
        private bool isDayWeatherSet;
        private bool isRainStarted;
        private bool isRainStopped;
        private float start;
        private float end;
        private DateTime wheatherDate = new DateTime(2000, 1, 1);

        private float change;
        #endregion

        #region Base Methods

        private void Start()
        {
            currentWeather = Weather.Sunny;
            
            // Both effects start with zero emission, so nothing falls until a ramp raises it.
            var emission = rainEffect.emission;
            emission.rateOverTimeMultiplier = 0;
            emission = showEffect.emission;
            emission.rateOverTimeMultiplier = 0;

            // Once the player's character controller exists, both effects are parented to it and
            // move with the player.
            _localPlayer.CharacterControllerInstalled += () =>
            {
                rainEffect.transform.parent = _localPlayer.CharacterController.transform;
                showEffect.transform.parent = _localPlayer.CharacterController.transform;
            };

            _time.TimeChanged += TimeChange;
        }

        private void Update()
        {
        }

        #endregion

        public void SetWeather(Weather weather, float time)
        {
            // Only one ramp runs; a stopped one never reaches its last lines, so currentEffect and
            // currentWeather still describe the weather before it.
            if (weatherChanging != null)
            {
                StopCoroutine(weatherChanging);
            }
            weatherChanging = StartCoroutine(SettingWeather(weather, time));
        }
        
        private IEnumerator SettingWeather(Weather weather, float time)
        {
            float progress = 0f;
            var targetEffect = WeatherEffect(weather);

            if (targetEffect != null)
            {
                // The target is shown, moved onto the player when possible and zeroed, so the ramp
                // starts from nothing.
                targetEffect.gameObject.SetActive(true);
                if (_localPlayer.CharacterController != null)
                {
                    targetEffect.transform.parent = _localPlayer.CharacterController.transform;
                }
                var emission = targetEffect.emission;
                emission.rateOverTimeMultiplier = 0;
            }
            
            // progress counts seconds and progress / time runs from 0 toward 1; with time 60,
            // after 30 s both rates are at 500. With time 0 or less the loop is skipped and the
            // target keeps zero emission.
            while (progress < time)
            {
                if (targetEffect != null)
                {
                    var emission = targetEffect.emission;
                    emission.rateOverTimeMultiplier = 1000 * (progress / time);
                }
                
                if (currentEffect != null)
                {
                    var emission = currentEffect.emission;
                    emission.rateOverTime = 1000 * (1 - (progress / time));
                }

                // The storm level moves only on changes to or from Sunny: Sunny to Rain raises it
                // from 0 toward 1, Rain to Sunny lowers it, and Rain to Snow leaves it.
                if (currentWeather == Weather.Sunny && weather != currentWeather)
                {
                    skyVisualizator.SetStorm(progress / time);
                }
                else if (weather == Weather.Sunny && weather != currentWeather)
                {
                    skyVisualizator.SetStorm(1 - (progress / time));
                }

                yield return new WaitForEndOfFrame();
                // Frame time is added after each yield, so a 0.1 s ramp lasts only a few frames.
                progress += Time.deltaTime;
            }

            if (currentEffect != null)
            {
                currentEffect.gameObject.SetActive(true);
                var emission = currentEffect.emission;
                // Whatever was falling before ends at zero emission.
                emission.rateOverTimeMultiplier = 0;
            }

            // Stored only after the ramp finishes; the next SetWeather fades out this effect.
            currentEffect = targetEffect;
            currentWeather = weather;
        }

        private ParticleSystem WeatherEffect(Weather weather)
        {
            // Sunny and any other value map to null, meaning no particle effect.
            switch (weather)
            {
                case Weather.Rain:
                    return rainEffect;
                case Weather.Snow:
                    return showEffect;
                default:
                    return null;
            }
        }

        private void TimeChange(float dayProgress, DateTime date)
        {
            // On the first event only, the last rolled date is read back, defaulting to
            // "01.01.2000" when nothing is stored.
            if (!isDayWeatherSet)
            {
                isDayWeatherSet = true;
                wheatherDate = DateTime.Parse(PlayerPrefs.GetString("wheatherDate", "01.01.2000"));

                // If the stored date differs in day or year, a fresh window is rolled and saved;
                // otherwise the saved window is reused.
                if (date.Day != wheatherDate.Day || wheatherDate.Year != date.Year)
                {
                    wheatherDate = date;
                    PlayerPrefs.SetString("wheatherDate", wheatherDate.ToString());
                    
                    // Random.Range with ints excludes 100, so this rolls 1 to 99, and rain comes
                    // with a roll up to rainProbability.
                    if (UnityEngine.Random.Range(1, 100) <= rainProbability)
                    {
                        // The start is capped so the window fits in the day: with 3 hours, start
                        // lies in [0, 0.875] and end in [0.125, 1].
                        start = UnityEngine.Random.Range(0f, (1f - (maxRainDuration / 24f)));
                        end = start + (maxRainDuration / 24f);
                    }
                    else
                    {
                        // No rain means an empty window at 0, which the checks below treat as
                        // started and then stopped.
                        start = 0;
                        end = 0;
                    }

                    PlayerPrefs.SetFloat("rainStartTime", start);
                    PlayerPrefs.SetFloat("rainEndTime", end);
                }
                else
                {
                    // Restarted on the same day: if the window has begun, rain returns almost at
                    // once with a 0.1 s ramp, and isRainStarted stops the 60 s ramp below from
                    // repeating.
                    start = PlayerPrefs.GetFloat("rainStartTime", 0f);
                    end = PlayerPrefs.GetFloat("rainEndTime", 0f);

                    if (dayProgress > start)
                    {
                        if (end > dayProgress)
                        {
                            SetWeather(Weather.Rain, 0.1f);
                        }
                        isRainStarted = true;
                    }
                }
            }

            // Runs on every event; on the first one wheatherDate already matches, so only a later
            // change of day resets the flags and rolls again.
            if (date.Day != wheatherDate.Day || wheatherDate.Year != date.Year)
            {
                wheatherDate = date;
                PlayerPrefs.SetString("wheatherDate", wheatherDate.ToString());
                isRainStarted = false;
                isRainStopped = false;

                if (UnityEngine.Random.Range(1, 100) <= rainProbability)
                {
                    start = UnityEngine.Random.Range(0f, (1f - (maxRainDuration / 24f)));
                    end = start + (maxRainDuration / 24f);
                }
                else
                {
                    start = 0;
                    end = 0;
                }

                PlayerPrefs.SetFloat("rainStartTime", start);
                PlayerPrefs.SetFloat("rainEndTime", end);
            }

            // Fires once per day when progress passes start; if end has also passed, no rain is
            // started, but the flag is still set.
            if (!isRainStarted && dayProgress > start)
            {

                if (end > dayProgress)
                {
                    SetWeather(Weather.Rain, 60f);
                }
                isRainStarted = true;
            }

            // Once the day progress passes the end, the weather turns back to sunny.
            if (!isRainStopped && dayProgress > end)
            {
                // Also fires on dry days, whose end is 0, giving one Sunny request per day; from
                // Sunny that changes neither storm nor effects.
                SetWeather(Weather.Sunny, 60f);
                isRainStopped = true;
            }
        }
    }
}
