/*
 * Passes mainUri, the bundle name "Grass" and the prefab format to LoaderBundle.
 */
namespace NorsaVio.ResourceLoading.AssetsBundle.Loader.GameObject.Map
{
    public class LoaderGrass : LoaderBundle
    {
        public LoaderGrass(string mainUri) : base(mainUri, "Grass", BundleFormat.prefab)
        {
        }
    }
}
