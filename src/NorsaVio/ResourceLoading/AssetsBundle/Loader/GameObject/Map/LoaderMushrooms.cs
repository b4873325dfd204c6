/*
 * Passes mainUri, the bundle name "Mushrooms" and the prefab format to LoaderBundle.
 */
namespace NorsaVio.ResourceLoading.AssetsBundle.Loader.GameObject.Map
{
    public class LoaderMushrooms : LoaderBundle
    {
        public LoaderMushrooms(string mainUri) : base(mainUri, "Mushrooms", BundleFormat.prefab)
        {
        }
    }
}
