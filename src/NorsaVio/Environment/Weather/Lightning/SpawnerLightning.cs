/*
 * Spawns LightningPrefab again and again at random points inside its own footprint, every 1 /
 * Frequency seconds. The footprint is a rectangle of its x and z scale, turned by its rotation, at
 * its own height.
 */
using System.Collections;
using UnityEngine;
using Zenject;

namespace NorsaVio.Environment.Weather.Lightning
{
    public class SpawnerLightning : MonoBehaviour
    {
        [Inject] private readonly Settings _settings;

        private float _halfLength;
        private float _halfWidth;

        private void Awake()
        {
            _halfLength = transform.localScale.z * 0.5f;
            _halfWidth = transform.localScale.x * 0.5f;
        }

        private void Start()
        {
            StartCoroutine(SpawnProcess());
        }
        
        private IEnumerator SpawnProcess()
        {
            // The delay is read once and reused, so later changes to Frequency have no effect.
            // Frequency 2 gives a strike every 0.5 s, and Frequency 0 gives an infinite wait.
            YieldInstruction delaySpawn = new WaitForSeconds(1 / _settings.Frequency);

            while (true)
            {
                yield return delaySpawn;
                
                var spawnPosition = new Vector3(Random.Range(-_halfWidth, _halfWidth), 0.0f, Random.Range(-_halfLength, _halfLength));
                // The offset turns with the zone; only its x and z are used, and y comes from the
                // zone's position.
                spawnPosition = transform.rotation * spawnPosition;
                spawnPosition =
                    new Vector3(transform.position.x + spawnPosition.x, transform.position.y,
                        transform.position.z + spawnPosition.z);
                // The strike takes the prefab's own rotation, not the zone's.
                Instantiate(_settings.LightningPrefab, spawnPosition, _settings.LightningPrefab.transform.rotation);
            }
        }
    }
}
