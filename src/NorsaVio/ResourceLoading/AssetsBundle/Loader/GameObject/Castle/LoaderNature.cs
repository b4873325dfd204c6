/*
 * A LoaderBundle for the "CastleNature" bundle in prefab format, with the given main URI.
 */
namespace NorsaVio.ResourceLoading.AssetsBundle.Loader.GameObject.Castle
{
    public class LoaderNature : LoaderBundle
    {
        public LoaderNature(string mainUri) : base(mainUri, "CastleNature", BundleFormat.prefab)
        {
        }
    }
}
