/*
 * Passes mainUri, the bundle name "Tiles" and the prefab format to LoaderBundle.
 */
namespace NorsaVio.ResourceLoading.AssetsBundle.Loader.GameObject.Map
{
    public class LoaderTiles : LoaderBundle
    {
        public LoaderTiles(string mainUri) : base(mainUri, "Tiles", BundleFormat.prefab)
        {
        }
    }
}
