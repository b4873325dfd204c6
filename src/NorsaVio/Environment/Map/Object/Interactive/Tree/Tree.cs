/*
 * Tree obstacle with separate inactive and active models, each with its own LOD group. Activation
 * swaps the models and keeps the attached effect, which ResetState destroys. SetLevel shrinks the
 * tree by level. SetGraphicQuality rebuilds both LOD groups from the serialized renderer lists.
 */
using NorsaVio.Gameplay;
using System.Collections.Generic;
using UnityEngine;

namespace NorsaVio.Environment.Map.Object.Interactive.Tree
{
    public class Tree : ObjectInteractive, IObstacle
    {
        [SerializeField] private LODGroup inactiveLODGroup;
        [SerializeField] private LODGroup activeLODGroup;
        /// <summary>
        /// Renderers in LOD order, highest detail first; each LOD built below uses exactly one
        /// renderer from these lists.
        /// </summary>
        [SerializeField] private List<Renderer> inactiveLODs;
        [SerializeField] private List<Renderer> activeLODs;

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

        /// <summary>
        /// Level 2 scales to 0.75 and level 3 to 0.5. Any other level leaves the current scale
        /// unchanged rather than restoring 1.
        /// </summary>
        public void SetLevel(int level)
        {
            if (level == 2)
            {
                transform.localScale = Vector3.one * 0.75f;
                return;
            }

            if (level == 3)
            {
                transform.localScale = Vector3.one * 0.5f;
            }
        }

        public void SetGraphicQuality(int lvl)
        {
            // Quality 0 keeps at most the first two renderers of each list; any other value uses
            // every renderer.
            if (lvl == 0)
            {
                // With five renderers this gives two LODs with thresholds 0.5 and 0. With one
                // renderer it gives a single LOD at 0, and an empty list gives no LODs.
                var lodCount = inactiveLODs.Count > 2 ? 2 : inactiveLODs.Count;
                var lods = new LOD[lodCount];
                for (var i = 0; i < lodCount; i++)
                {
                    // Each LOD spans an equal share of the screen height, so with two LODs the
                    // first gives way at 0.5 and the last stays down to 0.
                    lods[i] = new LOD((lodCount - 1f - i) / lodCount, new[] { inactiveLODs[i] });
                }

                // Bounds are recalculated because the set of renderers in the group has just
                // changed.
                inactiveLODGroup.SetLODs(lods);
                inactiveLODGroup.RecalculateBounds();

                lodCount = activeLODs.Count > 2 ? 2 : activeLODs.Count;
                lods = new LOD[lodCount];
                for (var i = 0; i < lodCount; i++)
                {
                    lods[i] = new LOD((lodCount - 1f - i) / lodCount, new[] { activeLODs[i] });
                }

                activeLODGroup.SetLODs(lods);
                activeLODGroup.RecalculateBounds();
            }
            else
            {
                // All renderers are used. With three, the thresholds are 2/3, 1/3 and 0, each LOD
                // covering an equal share of screen height.
                var lodCount = inactiveLODs.Count;
                var lods = new LOD[lodCount];
                for (var i = 0; i < lodCount; i++)
                {
                    lods[i] = new LOD((lodCount - 1f - i) / lodCount, new[] { inactiveLODs[i] });
                }

                inactiveLODGroup.SetLODs(lods);
                inactiveLODGroup.RecalculateBounds();

                lodCount = activeLODs.Count;
                lods = new LOD[lodCount];
                for (var i = 0; i < lodCount; i++)
                {
                    lods[i] = new LOD((lodCount - 1f - i) / lodCount, new[] { activeLODs[i] });
                }

                activeLODGroup.SetLODs(lods);
                activeLODGroup.RecalculateBounds();
            }
        }
    }
}
