/*
 * A flash whose light intensity follows _curve over its life, sampled at 0 at spawn and at 1 after
 * _lifetime seconds, when the object is destroyed.
 */
using UnityEngine;

namespace NorsaVio.Environment.Weather.Lightning
{
    public class Lightning : MonoBehaviour
    {
        [SerializeField] private float _lifetime;
        [SerializeField] private AnimationCurve _curve;
        [SerializeField, Space] private Light _light;

        private float _beginTime;

        private void Start()
        {
            _beginTime = 0.0f;
            Destroy(gameObject, _lifetime);
        }

        private void Update()
        {
            // Lerp clamps, so samples past 1 stay at 1.
            float timePosition = Mathf.Lerp(0.0f, 1.0f, _beginTime);
            _light.intensity = _curve.Evaluate(timePosition);
            // Adds this frame's share of the lifetime: with _lifetime 0.5, one second adds 2.
            _beginTime += 1.0f / _lifetime * Time.deltaTime;
        }
    }
}
