/*
 * A LoaderBundle for the "Chests" bundle in prefab format, with the given main URI.
 */
namespace NorsaVio.ResourceLoading.AssetsBundle.Loader.GameObject.Map
{
    public class LoaderChests : LoaderBundle
    {
        public LoaderChests(string mainUri) : base(mainUri, "Chests", BundleFormat.prefab)
        {
        }
    }
}
