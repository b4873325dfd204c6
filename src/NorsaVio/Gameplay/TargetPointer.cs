/*
 * Marker that SetPosition shows and moves and Hide deactivates; while active, it spins _projector
 * 90 degrees per second about its local z using MyTime.DeltaTime.
 */
using UnityEngine;

namespace NorsaVio.Gameplay
{
    public class TargetPointer : MonoBehaviour
    {
        [SerializeField] private Transform _projector;

        public void SetPosition(Vector3 position)
        {
            gameObject.SetActive(true);
            transform.position = position;
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        private void Update()
        {
            _projector.Rotate(Vector3.forward * 90f * MyTime.DeltaTime);
        }
    }
}
