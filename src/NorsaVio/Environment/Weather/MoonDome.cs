/*
 * Moon dome that swaps its emission texture by phase of the month: SkyVisualizator passes the day
 * state, the day of the month and the month length, and on the first call of each new day with
 * state above 0.3 a stage from specularStages is chosen and set as _EmissionMap.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace NorsaVio.Environment.Weather
{
    public class MoonDome : SkyDome
    {
        #region F'n'P'
        [SerializeField] private List<Texture2D> specularStages;
        [Inject]
        private readonly NorsaVio.Environment.Weather.TimeDay.TimeOfWorld _time;
        /// <summary>
        /// -1 differs from any day SkyVisualizator passes, so the first qualifying call always
        /// picks a stage.
        /// </summary>
        private int currentDay = -1;
        #endregion
        
        #region F'n'F'
        public void SetMounDay(float state, int day, int mounthLength)
        {
            if (currentDay != day && state > 0.3f)
            {
                // Recorded before the range check, so an out-of-range day is not retried until the
                // day changes.
                currentDay = day;
                // With 30 days and 8 stages, a stage lasts 3.75 days, and days 1 to 30 map to
                // stages 0 through 7.
                float frameDayLength = (float)mounthLength / specularStages.Count;

                int stageNum = (int)((day - 1) / frameDayLength);
                
                // With an empty list, frameDayLength is infinite and stageNum becomes 0, which
                // this check rejects.
                if (specularStages.Count > stageNum)
                {
                    Material.SetTexture("_EmissionMap", specularStages[stageNum]);
                }
            }
        }
        #endregion
    }
}
