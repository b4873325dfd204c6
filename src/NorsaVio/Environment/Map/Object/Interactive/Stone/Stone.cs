/*
 * A stone obstacle that switches between inactive and active models. It can also hold a visual
 * effect attached when it becomes active. ResetState undoes activation before the pooled base
 * reset runs.
 */
using NorsaVio.Gameplay;
using UnityEngine;

namespace NorsaVio.Environment.Map.Object.Interactive.Stone
{
    public class Stone : ObjectInteractive, IObstacle
    {
        [SerializeField] private GameObject _inactiveModel;
        [SerializeField] private GameObject _activeModel;

        private string _type;
        private bool _active;
        private VisualEffect _effect;

        public string Type => _type;
        public bool Active => _active;

        public void Init(string type, Vector3 pos)
        {
            Init(pos);
            _type = type;
        }

        public override void ResetState()
        {
            // Destroys the attached effect so no marker outlives the reset.
            if (_effect)
                Destroy(_effect.gameObject);

            ActivationCraft(false);
            base.ResetState();
        }

        public void ActivationCraft(bool value, VisualEffect effect = null)
        {
            // The stored effect is replaced even when null, so deactivating without an effect
            // clears the reference.
            _effect = effect;

            if (_inactiveModel)
                _inactiveModel.SetActive(!value);

            if (_activeModel)
                _activeModel.SetActive(value);

            _active = value;
        }

        public float GetStoppingDist()
        {
            var collider = GetComponent<BoxCollider>();
            // Returns half of the larger horizontal collider side. For example, size x 4 and z 6
            // gives 3.
            return collider.size.x > collider.size.z ? collider.size.x * 0.5f : collider.size.z * 0.5f;
        }
    }
}
