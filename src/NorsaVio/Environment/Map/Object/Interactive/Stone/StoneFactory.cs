/*
 * Creates stones through the shared factory, then sets their type and position and the TypeId
 * parsed after the first character.
 */
using Zenject;
using NorsaVio.ResourceLoading.AssetsBundle.Loader;
using System;
using UnityEngine;

namespace NorsaVio.Environment.Map.Object.Interactive.Stone
{
    public class StoneFactory : ObjectInteractiveFactory<Stone>
    {
        public StoneFactory(DiContainer container, [Inject(Id = "stone")] ObjectSettings settings) : base(container, settings, BundleType.Stones)
        {
        }

        public new Stone Create(string type, Vector3 position)
        {
            var result = base.Create(type, position);
            result.Init(type, position);
            result.TypeId = Convert.ToByte(type.Substring(1));
            return result;
        }
    }
}
