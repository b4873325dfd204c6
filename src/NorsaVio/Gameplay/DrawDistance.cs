/*
 * Sets the camera's far clip plane from its starting value, a time-of-day curve and a user
 * multiplier. It also passes a normalized version of that multiplier to the map provider as its
 * view range.
 */
using System;
using NorsaVio.Environment.Map.Provider;
using NorsaVio.Environment.Weather.TimeDay;
using UnityEngine;
using Zenject;

namespace NorsaVio.Gameplay
{
	public class DrawDistance : MonoBehaviour
	{
		[SerializeField]
		private float minRangeMult = 0.05f;

		[SerializeField]
		private float maxRangeMult = 4;

		[SerializeField]
		private AnimationCurve daytimeDistanceMultCurve;

		[Inject]
		private readonly TimeOfWorld _time;
		[Inject]
		private readonly MapProvider _mapProvider;

		private Camera _camera;

		/// <summary>
		/// Both multipliers start at 0, so the far plane stays at 1 until TimeChanged fires and
		/// GlobalDistanceMult is set.
		/// </summary>
		private float timeDistanceMult;
		private float defDistance;
		private float globalDistanceMult;

		public event Action GlobalDistanceMultChanged;

		public float MinRangeMult => minRangeMult;
		public float MaxRangeMult => maxRangeMult;

		public float GlobalDistanceMult
		{
			get => globalDistanceMult;
			set
			{
				globalDistanceMult = Mathf.Clamp(value, MinRangeMult, MaxRangeMult);
				// The map view range is divided by the midpoint of the allowed range, so the
				// midpoint gives 1. With the defaults the midpoint is 2.025, so a value of 4 gives
				// about 1.98 and 0.05 gives about 0.025.
				_mapProvider.ViewRangeMult = globalDistanceMult / Mathf.Lerp(MinRangeMult, MaxRangeMult, 0.5f);
				GlobalDistanceMultChanged?.Invoke();
			}
		}


		private void Awake()
		{
			_camera = GetComponent<Camera>();
			// The far plane set in the inspector becomes the base that the multipliers scale.
			defDistance = _camera.farClipPlane;
		}

		private void Start()
		{
			_time.TimeChanged += DaytimeDistance;
		}

		private void FixedUpdate()
		{
			// Adding 1 keeps the far plane positive. For example, a base of 500 with a time value
			// of 0.8 and a global value of 2 gives 801.
			_camera.farClipPlane = 1 + defDistance * timeDistanceMult * GlobalDistanceMult;
		}

		private void DaytimeDistance(float dayState, DateTime date)
		{
			timeDistanceMult = daytimeDistanceMultCurve.Evaluate(dayState);
		}
	}
}
