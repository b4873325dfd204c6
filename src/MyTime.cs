/*
 * Measures wall-clock seconds between calls to UpdateDeltaTime, clamped between 0.0001 and
 * Time.maximumDeltaTime.
 */
using System;
using UnityEngine;

public static class MyTime
{
    private static float _deltaTime;
    private static DateTime _oldTime;

    public static float DeltaTime
    {
        get { return _deltaTime; }
    }

    public static void UpdateDeltaTime()
    {
        // On the first call _oldTime is DateTime.MinValue, so the result is the maximum.
        _deltaTime = Mathf.Clamp((float)(DateTime.Now - _oldTime).TotalSeconds, 0.0001f,
            Time.maximumDeltaTime);
        _oldTime = DateTime.Now;
    }
}
