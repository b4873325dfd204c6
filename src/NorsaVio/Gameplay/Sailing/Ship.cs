/*
 * Ship that Init places at a position and yaw and ties to its ObjectActivator. Each activation
 * toggles an active flag and passes the ship and the new flag to Activated, which
 * SailingController turns into enter or exit messages. Show activates or deactivates the whole
 * GameObject.
 */
using System;
using NorsaVio.Environment.Map.Object;
using UnityEngine;

namespace NorsaVio.Gameplay.Sailing
{
    public class Ship : MonoBehaviour
    {
        public int Id { get; private set; }
        
        public Action<Ship, bool> Activated;

        private bool _isActive;

        public void Init(int id, Vector3 position, float angle)
        {
            Id = id;
            transform.position = position;
            // Only the y Euler angle is replaced; the x and z tilt stay as they were.
            var rotation = transform.localEulerAngles;
            rotation.y = angle;
            transform.localEulerAngles = rotation;

            // Each Init call adds another subscription, so Init is meant to run once per ship.
            GetComponent<ObjectActivator>().OnActivate += OnActivated;
        }

        private void OnActivated()
        {
            // Starts false, so the first activation reports true, the second false, and so on.
            _isActive = !_isActive;
            Activated?.Invoke(this, _isActive);
        }
        
        public void Show(bool state)
        {
            gameObject.SetActive(state);
        }
    }
}
