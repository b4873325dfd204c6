/*
 * A LoaderBundle for the "Bushes" bundle in prefab format, with the given main URI.
 */
namespace NorsaVio.ResourceLoading.AssetsBundle.Loader.GameObject.Map
{
    public class LoaderBushes : LoaderBundle
    {
        public LoaderBushes(string mainUri) : base(mainUri, "Bushes", BundleFormat.prefab)
        {
        }
    }
}
