/*
 * Downloads and caches the game's asset bundles at startup and serves the loaded assets by bundle
 * type. Awake registers one loader per BundleType, all built on the same base address. Start then
 * runs a chain of coroutines: fetch the manifest bundle, ask every loader how many bytes it still
 * needs, and confirm with the player when anything must be downloaded. After that it loads every
 * bundle in turn and reports success through ProgressLoadingAssets. Until that chain finishes, the
 * loaders hold no assets for the GetObject lookups to return.
 */
using System.Collections;
using System.Collections.Generic;
using NorsaVio.Helpers;
using NorsaVio.ResourceLoading.AssetsBundle.Loader.GameObject.Castle;
using NorsaVio.ResourceLoading.AssetsBundle.Loader.GameObject.Map;
using NorsaVio.ResourceLoading.AssetsBundle.Loader.Text;
using NorsaVio.ResourceLoading.AssetsBundle.Loader.Textures.UI;
using NorsaVio.UI.MessageDialog;
using UnityEngine;
using UnityEngine.Networking;
using Zenject;

namespace NorsaVio.ResourceLoading.AssetsBundle.Loader
{
    public class LoaderAssetsBundle : MonoBehaviour
    {
        #region Fields
        /// <summary>
        /// Zenject fills this when the container instantiates the component; every error and
        /// confirmation dialog is created through it.
        /// </summary>
        [Inject]
        private readonly MessagePanel.Factory _messageFactory;

        /// <summary>
        /// Holds one loader per bundle type. The size check and the loading pass both iterate it,
        /// and the GetObject lookups index it.
        /// </summary>
        private Dictionary<BundleType, LoaderBundle> _loadersBundle = new Dictionary<BundleType, LoaderBundle>();
        
        /// <summary>
        /// Base address shared by every loader; each loader appends its format folder and bundle
        /// name to it.
        /// </summary>
        const string _mainUri = "https://assets.example/download/1063/windows/";
        const string _uriBundle = "windows";
        /// <summary>
        /// Address of the manifest bundle: the base address with _uriBundle appended.
        /// </summary>
        const string _fullUri = _mainUri + _uriBundle;

        /// <summary>
        /// Holds the last dialog shown; StartDownloadBundles closes it when the player confirms.
        /// </summary>
        private MessagePanel _message;
        #endregion

        #region UnityMethods
        /// <summary>
        /// Registering here, before Start launches the coroutines, means the dictionary is complete
        /// when the size check and the loading pass iterate it. Dictionary.Add throws on a repeated
        /// key, so each BundleType can be added only once.
        /// </summary>
        private void Awake()
        {
            //Map
            _loadersBundle.Add(BundleType.Bushes, new LoaderBushes(_mainUri));
            _loadersBundle.Add(BundleType.Stones, new LoaderStones(_mainUri));
            _loadersBundle.Add(BundleType.Grass, new LoaderGrass(_mainUri));
            _loadersBundle.Add(BundleType.Tiles, new LoaderTiles(_mainUri));
            _loadersBundle.Add(BundleType.Trees, new LoaderTrees(_mainUri));
            _loadersBundle.Add(BundleType.Herbs, new LoaderHerbs(_mainUri));
            _loadersBundle.Add(BundleType.Mushrooms, new LoaderMushrooms(_mainUri));
            _loadersBundle.Add(BundleType.Chests, new LoaderChests(_mainUri));
            _loadersBundle.Add(BundleType.MapNavigation, new LoaderMapNavigation(_mainUri));
            _loadersBundle.Add(BundleType.MapsTilesData, new LoaderMapsTilesData(_mainUri));

            //Castle
            _loadersBundle.Add(BundleType.CastleEffects, new LoaderEffects(_mainUri));
            _loadersBundle.Add(BundleType.CastleNature, new LoaderNature(_mainUri));
            _loadersBundle.Add(BundleType.CastleProducts, new LoaderProducts(_mainUri));
            _loadersBundle.Add(BundleType.CastleBuildings, new LoaderBuildings(_mainUri));
            _loadersBundle.Add(BundleType.Castle, new LoaderCastle(_mainUri));
        }

        private void Start()
        {
            Debug.Log($"Full uri: {_fullUri}");
            Debug.Log($"Start loading assetsbundle");

            // The coroutine is started by name, so the method must keep exactly this name on this
            // component.
            StartCoroutine("TryDownloadManifest");
        }
        #endregion

        /// <summary>
        /// Looks up the loader for the type and lets it cast the asset at the given index; the
        /// result is null when the stored asset is not a T.
        /// </summary>
        public T GetObject<T>(BundleType type, byte index) where T : class
        {
            var loader = _loadersBundle[type];
            if (loader == null)
                return null;

            return loader.GetObject<T>(index);
        }

        /// <summary>
        /// Delegates to the loader's name list, so the index matches the position that the index
        /// overload of GetObject uses.
        /// </summary>
        public byte GetObjectIndex(BundleType type, string name)
        {
            Debug.Log($"Get index object{type}: {name}");
            return _loadersBundle[type].GetObjectIndex(name);
        }

        /// <summary>
        /// Same lookup as the index overload, but by asset name, searched in the loader's name
        /// list.
        /// </summary>
        public T GetObject<T>(BundleType type, string name) where T : class
        {
            Debug.Log("GetByName: " + name);
            var loader = _loadersBundle[type];
            if (loader == null)
                return null;
            return loader.GetObject<T>(name);
        }

        #region CallbackMethods
        /// <summary>
        /// First step of the chain: the manifest lists a hash for each bundle, and the loaders use
        /// it to tell whether their cached copy is current. A failed request or a missing manifest
        /// ends the chain with a dialog whose only button quits the application.
        /// </summary>
        private IEnumerator TryDownloadManifest()
        {
            Debug.Log("TryDownloadManifest assetsbundle");
            Debug.Log($"Path assetsbundle {_fullUri}");

            using var request = UnityWebRequestAssetBundle.GetAssetBundle(_fullUri);
            yield return request.SendWebRequest();
            if (request.isHttpError || request.isNetworkError)
            {
                Debug.Log(request.error);
                _message = _messageFactory.Create("Не вышло получить данные пакета загрузки, зайдите в игру позже.",
                    new[] { new MessageDialogButton.MessageButtonConfig("Хорошо", Application.Quit) });
                yield break;
            }

            var bundleManifest = DownloadHandlerAssetBundle.GetContent(request);

            // Unloading with false right after keeps the loaded manifest object usable while
            // freeing the bundle that held it.
            var manifest = bundleManifest.LoadAsset<AssetBundleManifest>("AssetBundleManifest");
            yield return manifest;
            bundleManifest.Unload(false);

            if (manifest == null)
            {
                Debug.Log($"Manifest not found assetsbundle");
                _message = _messageFactory.Create("Нарушена целостность подгрузки, зайдите в игру позже.",
                    new[] { new MessageDialogButton.MessageButtonConfig("Хорошо", Application.Quit) });
                yield break;
            }

            StartCoroutine(DownloadConfirmation(manifest));
        }

        /// <summary>
        /// Second step: each loader's CheckDownloadSize runs to completion before the next one
        /// starts, and cached bundles add nothing. For example, two uncached bundles of 1,048,576
        /// and 524,288 bytes plus one cached bundle give 1,572,864 bytes, so the dialog is shown. A
        /// total of zero skips straight to loading.
        /// </summary>
        private IEnumerator DownloadConfirmation(AssetBundleManifest manifest)
        {
            ulong downloadSize = 0;
            foreach(var load in _loadersBundle)
            {
                var loaderBundle = load.Value;
                yield return loaderBundle.CheckDownloadSize(manifest);
                downloadSize += loaderBundle.DownloadBundleSize;
            }

            if (downloadSize == 0)
                StartCoroutine(LoadingAssetsBundle(manifest));
            else
            {
                // Free space is read for a fixed drive path and compared with the download size;
                // the message texts label both values as megabytes.
                var diskAvailableSpace = SimpleDiskUtils.DiskUtils.CheckAvailableSpace("C:/");
                var downloadSizeMb = ConvertBytes.BytesToMbytes(downloadSize);
                if ((ulong)diskAvailableSpace < downloadSizeMb)
                {
                    // Only reached when space is short, so the unsigned subtraction cannot wrap.
                    var missingMegabytes = downloadSizeMb - (ulong)diskAvailableSpace;
                    _message = _messageFactory.Create($"На устройстве не хватает {missingMegabytes}mb. Освободите пожалуйста место для скачивания.",
                    new[] { new MessageDialogButton.MessageButtonConfig("Хорошо", Application.Quit) });
                }
                else
                {
                    // Formats the size with two decimal places for the confirmation text.
                    var downloadSizeFloatMegabytes = string.Format("{0:f2}", ConvertBytes.BytesToFloatMbytes(downloadSize));
                    _message = _messageFactory.Create($"Свободно {diskAvailableSpace}mb. " +
                        $"Требуется скачать {downloadSizeFloatMegabytes}mb файлов.",
                        new[]
                        {
                            new MessageDialogButton.MessageButtonConfig("Продолжить", () =>
                            {
                                StartDownloadBundles(manifest);
                            }),
                            new MessageDialogButton.MessageButtonConfig("Отмена", Application.Quit)
                        });
                }
            }
        }

        /// <summary>
        /// Only reached from the dialog's continue button, so _message is already set when it is
        /// closed here.
        /// </summary>
        private void StartDownloadBundles(AssetBundleManifest manifest)
        {
            _message.Close();
            StartCoroutine(LoadingAssetsBundle(manifest));
        }

        /// <summary>
        /// Final step: loads each bundle one after another, then raises the success event. Success
        /// is raised after the loop whatever each loader's outcome was.
        /// </summary>
        private IEnumerator LoadingAssetsBundle(AssetBundleManifest manifest)
        {
            foreach(var load in _loadersBundle)
            {
                yield return load.Value.TryDownloadAssetBundle(manifest);
            }

            ProgressLoadingAssets.Success();
            Debug.Log("Loading success");
        }
        #endregion
    }
}
