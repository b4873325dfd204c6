/*
 * Passes mainUri, the bundle name "Trees" and the prefab format to LoaderBundle.
 */
namespace NorsaVio.ResourceLoading.AssetsBundle.Loader.GameObject.Map
{
    public class LoaderTrees : LoaderBundle
    {
        public LoaderTrees(string mainUri) : base(mainUri, "Trees", BundleFormat.prefab)
        {
        }
    }
}
