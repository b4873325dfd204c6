/*
 * Plays this object's AudioSource as lightning flashes at random intervals while active, and
 * advances a 0-to-1 progress value across each flash. Activate schedules the first flash after a
 * random delay; each frame, Update fires any flash whose time has passed, then advances the
 * progress.
 */
using UnityEngine;

namespace NorsaVio.Environment.Weather.Lightning
{
    [RequireComponent(typeof(AudioSource))]
    public class FlashLightning : MonoBehaviour
    {
        [SerializeField] private float _lifetime;
        [SerializeField] private Vector2 _minMaxDelay;
        [SerializeField] private AnimationCurve _curve;

        private AudioSource _audioSource;

        private Color _baseColor;
        private float _nextActivateTime;
        private float _beginTime;

        private bool _isActive;

        private void Awake()
        {
            _audioSource = GetComponent<AudioSource>();
        }

        private void Update()
        {
            TryActivate();
            TryChangeIntensity();
        }

        public void Activate()
        {
            // The first flash waits a random delay between x and y seconds.
            _nextActivateTime = Time.time + Random.Range(_minMaxDelay.x, _minMaxDelay.y);
            _isActive = true;
        }

        public void Deactivate()
        {
            _isActive = false;
        }

        private void TryActivate()
        {
            if (_isActive == false || _nextActivateTime > Time.time)
                return;

            _beginTime = 0f;
            _audioSource.Play();
            // Example: lifetime 0.5 and range (2, 5) put the next flash 2.5 to 5.5 seconds later.
            _nextActivateTime = Time.time + _lifetime + Random.Range(_minMaxDelay.x, _minMaxDelay.y);
        }

        private void TryChangeIntensity()
        {
            // Lerp clamps, so intensity stays at 1 once progress passes 1.
            var intensity = Mathf.Lerp(0f, 1f, _beginTime);
            // Progress reaches 1 after _lifetime seconds.
            _beginTime += (1f / _lifetime) * Time.deltaTime;
        }
    }
}
