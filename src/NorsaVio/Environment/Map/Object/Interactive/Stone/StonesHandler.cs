/*
 * Stone handler that can turn a tracked stone into its active state with an "ore_marker" effect.
 */
using NorsaVio.Gameplay;
using UnityEngine;
using Zenject;

namespace NorsaVio.Environment.Map.Object.Interactive.Stone
{
    public class StonesHandler : ObjectHandler<Stone>
    {
        [Inject] private readonly VisualEffect.Factory _vfxFactory;

        public bool TryActivateItem(int hash)
        {
            var result = TryGetItemByHash(hash);
            // Activates only a stone that is found, is not already active and is not of type "k0";
            // in every other case it returns false.
            if (result && !result.Active && result.Type != "k0")
            {
                var effect = _vfxFactory.Create("ore_marker", result.transform.position, -1f);
                // Parenting the effect makes it follow the stone and lets Stone.ResetState destroy
                // it.
                effect.transform.SetParent(result.transform);
                result.ActivationCraft(true, effect);
                return true;
            }

            return false;
        }
    }
}
