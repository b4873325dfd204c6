/*
 * Randomizes a placed decoration when it starts. It keeps the object with probability
 * _probabilityPercentage, can move it horizontally to within _offsetPosition of its parent's
 * origin, and gives it a random yaw.
 */
using UnityEngine;

namespace NorsaVio.Environment.Map.Object.Decoration
{
    public class Spawn : MonoBehaviour
    {
        [SerializeField] private bool _randomPosition = true;
        [SerializeField] private float _offsetPosition;
        [SerializeField] private float _probabilityPercentage = 0.3f;

        private void Start()
        {
            // Destroy is deferred to the end of the frame, so the position and rotation steps
            // below still run this frame.
            if (Random.Range(0f, 1f) > _probabilityPercentage)
                Destroy(gameObject);

            if (_randomPosition)
            {
                var localPosition = Random.insideUnitSphere * _offsetPosition;
                localPosition.y = transform.localPosition.y;
                transform.localPosition = localPosition;
            }

            var playerRot = transform.rotation.eulerAngles;
            var randomRot = Quaternion.Euler(playerRot.x, Random.rotation.eulerAngles.y, playerRot.z);
            transform.rotation = randomRot;
        }
    }
}
