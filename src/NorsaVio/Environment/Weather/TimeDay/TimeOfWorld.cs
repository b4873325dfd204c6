/*
 * Drives the world clock as a fraction of a day. On start it reads the Date header of a web
 * response and turns its time of day into dayProgress; from then on one second of game time
 * advances it by one second of the day. Each step raises TimeChanged with the fraction and the
 * date, and passing the end of a day resets the fraction to 0 and moves the date on. SetTime
 * overrides both at any time.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace NorsaVio.Environment.Weather.TimeDay
{
    public class TimeOfWorld : MonoBehaviour
    {
        private const string WebServiceUrl = "http://www.google.com";
        private const int MskUTC = 3;

        /// <summary>
        /// Constants may refer to ones declared later; this evaluates to 86400.
        /// </summary>
        private const float SecondsInDay = 24.0f * SecondsInHour;

        private const float SecondsInHour = 60.0f * SecondsInMinute;

        private const float SecondsInMinute = 60.0f;

        private const float MinutesInHour = 60.0f;

        /// <summary>
        /// The clock steps at most every 0.02 s, and each step adds the seconds since the last one
        /// over 86400.
        /// </summary>
        private const float TimeUpdateFrequency = 0.02f;

        private Light _light;

        /// <summary>
        /// A double: near 1, a float would round off a large part of each step's few millionths of
        /// a day.
        /// </summary>
        private double dayProgress;

        private DateTime date;

        /// <summary>
        /// Set only after a response arrives, so if the request fails the clock never advances,
        /// although SetTime still raises TimeChanged.
        /// </summary>
        private bool _loadSuccess;

        /// <summary>
        /// The Time.time from which the next step may run.
        /// </summary>
        private float _lightChangeTime;

        /// <summary>
        /// Raised with the day fraction, from 0 to 1, and the date.
        /// </summary>
        public event Action<float, DateTime> TimeChanged;
        
        private void Start()
        {
            StartCoroutine(TryLoadServiceDateTime());
        }

        private IEnumerator TryLoadServiceDateTime()
        {
            using UnityWebRequest webRequest = UnityWebRequest.Get(WebServiceUrl);
            yield return webRequest.SendWebRequest();
            if (webRequest.isHttpError || webRequest.isNetworkError)
            {
                Debug.LogWarning($"{WebServiceUrl} service not responding.");
                yield break;
            }

            string serviceDate = webRequest.GetResponseHeaders()["Date"];
            if (!DateTime.TryParse(serviceDate, out var dateTime))
            {
                Debug.LogWarning($"{serviceDate} : failed to parse.");
            }

            // On a failed parse only the warning is logged, and dateTime stays DateTime.MinValue,
            // so the clock starts from midnight.
            date = dateTime;
            // For 13:30:15 this is 48615 / 86400, about 0.5627.
            dayProgress = (dateTime.Hour * SecondsInHour + dateTime.Minute * MinutesInHour + dateTime.Second) /
                          SecondsInDay;
            _loadSuccess = true;
            // The first step runs 0.02 s after the load.
            _lightChangeTime = Time.time + TimeUpdateFrequency;
            TimeChanged?.Invoke((float)dayProgress, date);
        }

        private void Update()
        {
            ChangeTime();
        }

        private void ChangeTime()
        {
            // Update calls this every frame, but a step happens only after a successful load and
            // once the scheduled time has come.
            if (!_loadSuccess || _lightChangeTime > Time.time)
            {
                return;
            }

            // Adds the time passed since the last step, which a frame can make longer than
            // TimeUpdateFrequency.
            dayProgress += (Time.time - _lightChangeTime + TimeUpdateFrequency) / SecondsInDay;
            _lightChangeTime = Time.time + TimeUpdateFrequency;

            // The part beyond 1 is dropped, so the new day starts at exactly 0.
            if (dayProgress > 1.0f)
            {
                dayProgress = 0.0f;
                date += TimeSpan.FromDays(1);
            }

            TimeChanged?.Invoke((float)dayProgress, date);
        }

        public void SetTime(DateTime date)
        {
            this.date = date;
            // Seconds are dropped, so 06:45:30 gives 24300 / 86400 = 0.28125. This does not set
            // _loadSuccess.
            dayProgress = (date.Hour * SecondsInHour + date.Minute * MinutesInHour) / SecondsInDay;
            TimeChanged?.Invoke((float)dayProgress, date);
        }
    }
}
