/*
 * Asset bundle file formats numbered 1 to 3; the default value 0 matches no member.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace NorsaVio.ResourceLoading.AssetsBundle.Loader
{
    [UsedImplicitly]
    public enum BundleFormat
    {
        prefab = 1,
        png    = 2,
        txt    = 3
    }
}
