/*
 * Maps type codes to asset names and resolves them to prefab components through the asset bundle
 * loader.
 */
using System.Linq;
using NorsaVio.ResourceLoading.AssetsBundle.Loader;
using UnityEngine;

namespace NorsaVio.Environment.Map.Object.Interactive
{
    [System.Serializable]
public class ObjectInteractivePreset
{
    public string Type;
    public string Name;
}

    [System.Serializable]
public class ObjectSettings
{
    [SerializeField] private ObjectInteractivePreset[] _objectPresets;

    public T GetPrefab<T>(LoaderAssetsBundle loader, string type, BundleType bundleType) where T : ObjectInteractive
    {
        // If presets repeat a type, the first match wins. With no match the method returns null,
        // and the factory then throws.
        var preset = _objectPresets.FirstOrDefault(item => item.Type == type);
        if (preset != null)
        {
            var prefab = loader.GetObject<GameObject>(bundleType, preset.Name);
            return prefab.GetComponent<T>();
        }

        return null;
    }
}
}
