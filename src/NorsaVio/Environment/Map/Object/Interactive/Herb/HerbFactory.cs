/*
 * Creates herb instances through the shared interactive factory, using the "herb" presets and the
 * Herbs bundle, then sets TypeId from the type code.
 */
using Zenject;
using NorsaVio.ResourceLoading.AssetsBundle.Loader;
using System;
using UnityEngine;

namespace NorsaVio.Environment.Map.Object.Interactive.Herb
{
    public class HerbFactory : ObjectInteractiveFactory<Herb>
    {
        public HerbFactory(DiContainer container, [Inject(Id = "herb")] ObjectSettings settings) : base(container, settings, BundleType.Herbs)
        {
        }

        public new Herb Create(string type, Vector3 pos)
        {
            var result = base.Create(type, pos);
            // Drops the first character and parses the rest as a byte: "h7" gives 7. Non-numeric
            // text or values over 255 throw.
            result.TypeId = Convert.ToByte(type.Substring(1));
            return result;
        }
    }
}
