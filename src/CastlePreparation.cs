/*
 * Creates the castle once asset bundles have finished loading. The constructor subscribes to the
 * static loading-success event, and the handler instantiates the castle prefab through the Zenject
 * container.
 */
using NorsaVio.Environment.Map.Object.Decoration.Castle;
using NorsaVio.ResourceLoading.AssetsBundle;
using NorsaVio.ResourceLoading.AssetsBundle.Loader;
using UnityEngine;
using Zenject;

public class CastlePreparation
{
    [Inject] private LoaderAssetsBundle _loader;

    private DiContainer _container;
    private Castle _castle;
    private string _castleName = "Castle";

    public Castle Castle
    {
        get { return _castle; }
    }

    public CastlePreparation(DiContainer container)
    {
        _container = container;
        ProgressLoadingAssets.OnSuccess += LoadingSuccess;
    }

    private void LoadingSuccess()
    {
        // Castle stays null until this runs. Instantiating through the container lets the prefab's
        // injected fields resolve.
        _castle = _container
            .InstantiatePrefab(_loader.GetObject<GameObject>(BundleType.Castle, _castleName))
            .GetComponent<Castle>();
    }
}
