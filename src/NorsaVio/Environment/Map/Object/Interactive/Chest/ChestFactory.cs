/*
 * Creates chest instances through the shared interactive factory, using the "chest" presets and
 * the Chests bundle, then sets TypeId from the type code.
 */
using Zenject;
using NorsaVio.ResourceLoading.AssetsBundle.Loader;
using System;
using UnityEngine;

namespace NorsaVio.Environment.Map.Object.Interactive.Chest
{
    public class ChestFactory : ObjectInteractiveFactory<Chest>
    {
        public ChestFactory(DiContainer container, [Inject(Id = "chest")] ObjectSettings settings) : base(container, settings, BundleType.Chests)
        {
        }

        public new Chest Create(string type, Vector3 pos)
        {
            var result = base.Create(type, pos);
            // Drops the first character and parses the rest as a byte: "c12" gives 12. Non-numeric
            // text or values over 255 throw.
            result.TypeId = Convert.ToByte(type.Substring(1));
            return result;
        }
    }
}
