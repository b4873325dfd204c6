/*
 * Passes mainUri, the bundle name "Stones" and the prefab format to LoaderBundle.
 */
namespace NorsaVio.ResourceLoading.AssetsBundle.Loader.GameObject.Map
{
    public class LoaderStones : LoaderBundle
    {
        public LoaderStones(string mainUri) : base(mainUri, "Stones", BundleFormat.prefab)
        {
        }
    }
}
