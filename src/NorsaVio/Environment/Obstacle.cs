/*
 * Empty MonoBehaviour that tags a scene object as an IObstacle.
 */
using UnityEngine;
using Zenject;

namespace NorsaVio.Environment
{
    public class Obstacle : MonoBehaviour, IObstacle
    {
    }
}
