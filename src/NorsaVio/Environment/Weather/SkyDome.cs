/*
 * Base for sky domes: Start caches the Transform and material, and each physics step moves the
 * dome to the injected local player's position.
 */
using NorsaVio.Gameplay;
using UnityEngine;
using Zenject;

namespace NorsaVio.Environment.Weather
{
    public class SkyDome : MonoBehaviour
    {
        #region F'n'P'
        [Inject] protected readonly LocalPlayerController target;
        public LocalPlayerController Target => target;
        public Material Material { get; private set; }
        public Transform Transform { get; private set; }
        #endregion

        #region Base Methods

        /// <summary>
        /// Not virtual; subclasses that declare Start must call base.Start, since Material and
        /// Transform are set only here.
        /// </summary>
        protected void Start()
        {
            Transform = transform;
            // Renderer.material gives this renderer its own material instance, so colour and
            // texture changes reach only this dome.
            Material = GetComponent<Renderer>().material;
        }

        protected void FixedUpdate()
        {
            if (target != null)
            {
                Transform.position = target.Position;
            }
        }
        #endregion
    }
}
