/*
 * A LoaderBundle for the "CastleProducts" bundle in prefab format, with the given main URI.
 */
namespace NorsaVio.ResourceLoading.AssetsBundle.Loader.GameObject.Castle
{
    public class LoaderProducts : LoaderBundle
    {
        public LoaderProducts(string mainUri) : base(mainUri, "CastleProducts", BundleFormat.prefab)
        {
        }
    }
}
