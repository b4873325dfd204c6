/*
 * Lets non-MonoBehaviour services run coroutines on this component.
 */
using System.Collections;
using UnityEngine;

namespace NorsaVio.Services
{
    public class AsyncProvider : MonoBehaviour
    {
        public Coroutine StartAsync(IEnumerator coroutine) => StartCoroutine(coroutine);
    }
}
