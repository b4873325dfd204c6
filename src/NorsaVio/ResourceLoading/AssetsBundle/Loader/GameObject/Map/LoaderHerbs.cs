/*
 * Passes mainUri, the bundle name "Herbs" and the prefab format to LoaderBundle.
 */
namespace NorsaVio.ResourceLoading.AssetsBundle.Loader.GameObject.Map
{
    public class LoaderHerbs : LoaderBundle
    {
        public LoaderHerbs(string mainUri) : base(mainUri, "Herbs", BundleFormat.prefab)
        {
        }
    }
}
