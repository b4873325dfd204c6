/*
 * A LoaderBundle for the "Castle" bundle in prefab format, with the given main URI.
 */
namespace NorsaVio.ResourceLoading.AssetsBundle.Loader.GameObject.Castle
{
    public class LoaderCastle : LoaderBundle
    {
        public LoaderCastle(string mainUri) : base(mainUri, "Castle", BundleFormat.prefab)
        {
        }
    }
}
