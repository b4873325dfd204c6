/*
 * A LoaderBundle for the "CastleEffects" bundle in prefab format, with the given main URI.
 */
namespace NorsaVio.ResourceLoading.AssetsBundle.Loader.GameObject.Castle
{
    public class LoaderEffects : LoaderBundle
    {
        public LoaderEffects(string mainUri) : base(mainUri, "CastleEffects", BundleFormat.prefab)
        {
        }
    }
}
