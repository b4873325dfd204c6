/*
 * Spins the object about _axis at _speedRotation degrees per second, timed by MyTime's wall-clock
 * delta.
 */
using UnityEngine;

public class RotationConstant : MonoBehaviour
{
    [SerializeField] private float _speedRotation = 10.0f;

    [SerializeField] private Vector3 _axis;
    [SerializeField] private bool _inversion;
    
    void Awake()
    {
        if (_inversion)
        {
            _speedRotation = -_speedRotation;
        }

        // The speed is folded into the axis once: axis (0,1,0) with speed 10, inverted, gives
        // (0,-10,0).
        _axis *= _speedRotation;
    }

    void Update()
    {
        transform.Rotate(_axis * MyTime.DeltaTime);
    }
}
