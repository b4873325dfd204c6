/*
 * Exposes input as two events: a tap carrying a Vector3, and an escape press.
 */
using System;
using NorsaVio.Gameplay;
using UnityEngine;

namespace NorsaVio.Base
{
    public interface IInputSource
    {
        event Action<Vector3> ActionTap;
        event Action EscapePressed;
    }
}
