/*
 * Pooled-less particle effects created by name. VisualEffectFactory finds the prefab in its
 * Settings presets, instantiates it through the DiContainer and calls Init with a position and
 * lifetime. A positive lifetime destroys the effect after that many seconds; zero or less instead
 * checks every CheckAliveInterval seconds and destroys it once no child particle system is alive.
 */
using System;
using NorsaVio.Services;
using UnityEngine;
using Zenject;

namespace NorsaVio.Gameplay
{
    public class VisualEffect : MonoBehaviour
    {
        /// <summary>
        /// Zenject factory type for the same (name, position, lifetime) signature.
        /// </summary>
        public class Factory : Factory<string, Vector3, float, VisualEffect>
        {
        }

        [Inject]
        private readonly AsyncProvider _asyncProvider;

        private float _lifetime;
        private float _createdTime;
        private ParticleSystem[] _particleSystems;
        private const float CheckAliveInterval = 3f;
        /// <summary>
        /// Starts at 0, so the first alive check happens once Time.time reaches 3.
        /// </summary>
        private float _checkAliveTime;

        public void Init(Vector3 position, float lifetime)
        {
            transform.position = position;
            _lifetime = lifetime;
            // Child particle systems are gathered once here; with none, allDead stays true and the
            // effect is removed at the first check.
            _particleSystems = GetComponentsInChildren<ParticleSystem>();
            _createdTime = Time.time;
        }

        private void Update()
        {
            if (_lifetime > 0)
            {
                // Lifetime 2 created at time 10 is destroyed in the first frame at or after 12.
                if (Time.time - _createdTime >= _lifetime)
                {
                    Destroy(gameObject);
                }
                return;
            }

            // Checking only every 3 seconds means an effect can outlive its particles by up to
            // that long.
            if (Time.time - _checkAliveTime >= CheckAliveInterval)
            {
                _checkAliveTime = Time.time;
                var allDead = true;
                foreach (var ps in _particleSystems)
                {
                    if (ps.IsAlive())
                    {
                        allDead = false;
                        break;
                    }
                }

                if (allDead)
                {
                    Destroy(gameObject);
                }
            }
        }
    }

    public class VisualEffectFactory : IFactory<string, Vector3, float, VisualEffect>
    {
        private readonly DiContainer _container;
        private readonly Settings _settings;


        public VisualEffectFactory(DiContainer container, Settings settings)
        {
            _container = container;
            _settings = settings;
        }

        public VisualEffect Create(string name, Vector3 position, float lifetime)
        {
            var prefab = _settings.GetPrefab(name);
            // An unknown name gives a null prefab, and Create then returns null, which callers
            // must handle.
            if (prefab)
            {
                // Instantiating through the container fills [Inject] fields; the VisualEffect
                // component must be on the prefab root.
                var visualEffect = _container.InstantiatePrefab(prefab).GetComponent<VisualEffect>();
                visualEffect.Init(position, lifetime);
                return visualEffect;
            }

            return null;
        }

        [Serializable]
        public class Settings
        {
            [Serializable]
            public class VisualEffectConfig
            {
                public string Name;
                public VisualEffect Prefab;
            }
            
            public VisualEffectConfig[] VisualEffectPresets;
            
            public VisualEffect GetPrefab(string name)
            {
                // The first preset whose name matches exactly, case-sensitive, wins; later
                // duplicates are ignored.
                foreach (VisualEffectConfig preset in VisualEffectPresets)
                {
                    if (preset.Name == name)
                    {
                        return preset.Prefab;
                    }
                }
                return null;
            }
        }
    }
}
