/*
 * Base for pooled scene objects. It carries the byte type id that picks its pool stack and a
 * serialized collider radius; it can be placed on the ground, and it resets to an inactive state
 * at the origin.
 */
using System;
using UnityEngine;
using NorsaVio.Helpers;

namespace NorsaVio.Environment.Pools
{
    public class PoolingObject : MonoBehaviour, IPooling
    {
        [SerializeField] private float _radiusCollider;
        private byte _typeId;

        public float RadiusCollider => _radiusCollider;

        public byte TypeId
        {
            get => _typeId;
            set => _typeId = value;
        }

        public void Init(Vector3 pos)
        {
            // RaycastHelper changes pos in place before it is applied.
            RaycastHelper.SnapToGround(ref pos);
            transform.position = pos;
        }

        /// <summary>
        /// Override this to reset more state; ReturnObject calls it before pushing the object.
        /// </summary>
        public virtual void ResetState()
        {
            transform.position = Vector3.zero;
            gameObject.SetActive(false);
        }
    }
}
