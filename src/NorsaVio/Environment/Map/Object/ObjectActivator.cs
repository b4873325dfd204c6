/*
 * Raises OnActivate for all subscribers whenever Activate is called.
 */
using System;
using UnityEngine;

namespace NorsaVio.Environment.Map.Object
{
    public class ObjectActivator : MonoBehaviour
    {
        public event Action OnActivate;

        public void Activate()
        {
            OnActivate?.Invoke();
        }
    }
}
