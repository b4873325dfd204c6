/*
 * Tree handler that can turn a tracked tree into its active state with an effect named after its
 * type.
 */
using NorsaVio.Gameplay;
using UnityEngine;
using Zenject;

namespace NorsaVio.Environment.Map.Object.Interactive.Tree
{
    public class TreesHandler : ObjectHandler<Tree>
    {
        [Inject] private readonly VisualEffect.Factory _vfxFactory;

        public bool TryActivateItem(int hash)
        {
            var result = TryGetItemByHash(hash);

            // Activates only a tree that is found, is not already active and is not of type "w0";
            // in every other case it returns false.
            if (result && !result.Active && result.Type != "w0")
            {
                // The tree's own Type string is used as the effect name, so each type code needs a
                // matching effect.
                var effect = _vfxFactory.Create(result.Type, result.transform.position, -1f);
                effect.transform.SetParent(result.transform);
                result.ActivationCraft(true, effect);
                return true;
            }

            return false;
        }
    }
}
