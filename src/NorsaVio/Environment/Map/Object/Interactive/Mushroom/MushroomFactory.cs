/*
 * Creates mushroom instances through the shared interactive factory, using the "mushroom" presets
 * and the Mushrooms bundle.
 */
using Zenject;
using NorsaVio.ResourceLoading.AssetsBundle.Loader;
using System;
using UnityEngine;

namespace NorsaVio.Environment.Map.Object.Interactive.Mushroom
{
    public class MushroomFactory : ObjectInteractiveFactory<Mushroom>
    {
        public MushroomFactory(DiContainer container, [Inject(Id = "mushroom")] ObjectSettings settings) : base(container, settings, BundleType.Mushrooms)
        {
        }

        public new Mushroom Create(string type, Vector3 position)
        {
            var result = base.Create(type, position);
            // Unlike the chest and herb factories, this passes the position to Init before TypeId
            // is parsed from the type code after its first character.
            result.Init(position);
            result.TypeId = Convert.ToByte(type.Substring(1));
            return result;
        }
    }
}
