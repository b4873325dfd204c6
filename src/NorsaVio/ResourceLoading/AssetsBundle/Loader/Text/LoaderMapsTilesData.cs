/*
 * Passes mainUri, the bundle name "MapsTilesData" and the txt format to LoaderBundle.
 */
namespace NorsaVio.ResourceLoading.AssetsBundle.Loader.Text
{
    public class LoaderMapsTilesData : LoaderBundle
    {
        public LoaderMapsTilesData(string mainUri) : base(mainUri, "MapsTilesData", BundleFormat.txt)
        {
        }
    }
}
