/*
 * Passes mainUri, the bundle name "MapNavigation" and the png format to LoaderBundle, for UI
 * textures.
 */
namespace NorsaVio.ResourceLoading.AssetsBundle.Loader.Textures.UI
{
    public class LoaderMapNavigation : LoaderBundle
    {
        public LoaderMapNavigation(string mainUri) : base(mainUri, "MapNavigation", BundleFormat.png)
        {
        }
    }
}
