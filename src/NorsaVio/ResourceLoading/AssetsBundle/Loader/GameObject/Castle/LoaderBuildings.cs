/*
 * A LoaderBundle for the "CastleBuildings" bundle in prefab format, with the given main URI.
 */
namespace NorsaVio.ResourceLoading.AssetsBundle.Loader.GameObject.Castle
{
    public class LoaderBuildings : LoaderBundle
    {
        public LoaderBuildings(string mainUri) : base(mainUri, "CastleBuildings", BundleFormat.prefab)
        {
        }
    }
}
