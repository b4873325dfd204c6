/*
 * Base class for a loader of one asset bundle. It derives the bundle's download address and
 * manifest name from the base address, format and bundle name, and it reads the list of asset
 * names to load from a text resource. CheckDownloadSize, run first, records how many bytes an
 * uncached bundle would cost. TryDownloadAssetBundle then fetches the bundle or reuses the cached
 * copy, loads each listed asset into an array in list order, and removes older cached versions.
 * The lookup methods index that array through the same name list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace NorsaVio.ResourceLoading.AssetsBundle.Loader
{
    public class LoaderBundle
    {
        #region Fields
        private readonly BundleFormat _format;
        private readonly string _fullUri;
        private readonly string _fullBundleName;
        /// <summary>
        /// Asset names in file order; positions here are the indices used by every lookup.
        /// </summary>
        private readonly string[] _bundlesName;
        /// <summary>
        /// Stays 0 when the bundle is already cached or the size request fails.
        /// </summary>
        private ulong _downloadBundleSize = 0;
        /// <summary>
        /// Null until TryDownloadAssetBundle has loaded the bundle.
        /// </summary>
        private Object[] _bundles;

        private const string _pathCache = "AssetsBundle/";
        private const string _pathResources = "ResourcesLoading/";
        private const string _constant = "Constant/";
        #endregion

        #region Properties
        public ulong DownloadBundleSize { get => _downloadBundleSize; }
        #endregion

        #region Constructors
        /// <summary>
        /// Example: for base M, name Trees, format prefab and constant false, the address is M
        /// followed by prefab/trees, the manifest name is prefab/trees, and the name list is read
        /// from ResourcesLoading/prefab/Trees. Setting constant inserts constant/ after the format.
        /// Only the address and the manifest name are lower-cased; the resource path keeps the
        /// given casing.
        /// </summary>
        protected LoaderBundle(string mainUri, string bundleName, BundleFormat bundleFormat, bool constant = false)
        {
            _format = bundleFormat;
            var format = $"{_format.ToString()}/";
            string path;
            if (constant)
            {
                _fullUri = $"{mainUri}{format.ToLower()}{_constant.ToLower()}{bundleName.ToLower()}";
                _fullBundleName = $"{format.ToLower()}{_constant.ToLower()}{bundleName.ToLower()}";
                path = $"{_pathResources}{format}{_constant}{bundleName}";
            }
            else
            {
                _fullUri = $"{mainUri}{format.ToLower()}{bundleName.ToLower()}";
                _fullBundleName = $"{format.ToLower()}{bundleName.ToLower()}";
                path = $"{_pathResources}{format}{bundleName}";
            }
            _bundlesName = ReadFileWithNames(path);
        }
        #endregion

        #region Methods
        /// <summary>
        /// A cache hit for the manifest's hash ends early and leaves the size at 0. Otherwise a
        /// HEAD request reads Content-Length without downloading the body.
        /// </summary>
        public IEnumerator CheckDownloadSize(AssetBundleManifest manifest)
        {
            string cachePathFile = _pathCache + _fullBundleName;
            Hash128 bundleHash = manifest.GetAssetBundleHash(_fullBundleName);
            var cachedBundle = new CachedAssetBundle(cachePathFile, bundleHash);

            if (Caching.IsVersionCached(cachedBundle))
            {
                yield break;
            }
            using var request = UnityWebRequest.Head(_fullUri);
            yield return request.SendWebRequest();

            if (request.isHttpError || request.isNetworkError)
            {
                Debug.LogWarning($"Error loading {_fullUri}");
                Debug.LogWarning(request.error);
                yield break;
            }

            // Convert.ToUInt64 of a null string gives 0, so a response without this header counts
            // as nothing to download.
            _downloadBundleSize = Convert.ToUInt64(request.GetResponseHeader("Content-Length"));
            
            yield break;
        }

        /// <summary>
        /// The CachedAssetBundle key, made of the cache path plus the manifest hash, lets
        /// UnityWebRequest reuse a cached copy with that hash; otherwise it downloads the bundle
        /// and stores it under that key.
        /// </summary>
        public IEnumerator TryDownloadAssetBundle(AssetBundleManifest manifest)
        {
            var cachePathFile = _pathCache + _fullBundleName;
            Hash128 bundleHash = manifest.GetAssetBundleHash(_fullBundleName);
            var cachedBundle = new CachedAssetBundle(cachePathFile, bundleHash);
            DisplayProcessType(cachedBundle);

            using UnityWebRequest request = UnityWebRequestAssetBundle.GetAssetBundle(_fullUri, cachedBundle);
            yield return request.SendWebRequest();

            var sizeString = request.GetResponseHeader("Content-Length");

            LoggingManager.AddLog($"Size packet {_fullBundleName} - {request.downloadedBytes}");

            if (request.isHttpError || request.isNetworkError)
            {
                ProgressLoadingAssets.UpdateStatus($"Error loading {_fullBundleName}");
                Debug.Log(request.error);
                yield break;
            }

            var bundleIn = DownloadHandlerAssetBundle.GetContent(request);

            // Allocated only after a successful request and sized to the name list, so slot i
            // matches name i.
            _bundles = new Object[_bundlesName.Length];
            for(int i = 0; i < _bundlesName.Length; i ++)
            {
                // Only the prefab, png and txt formats load anything; any other format leaves
                // every slot null.
                switch (_format)
                {
                    case BundleFormat.prefab:
                        var prefab = bundleIn.LoadAsset<UnityEngine.GameObject>(_bundlesName[i]);
                        // Yielding a loaded object only pauses the coroutine until the next frame,
                        // so the loads spread over several frames.
                        yield return prefab;
                        _bundles[i] = prefab;
                        break;
                    case BundleFormat.png:
                        var texture = bundleIn.LoadAsset<Texture2D>(_bundlesName[i]);
                        yield return texture;
                        _bundles[i] = texture;
                        break;
                    case BundleFormat.txt:
                        var text = bundleIn.LoadAsset<TextAsset>(_bundlesName[i]);
                        yield return text;
                        _bundles[i] = text;
                        break;
                    default: break;
                }
            }
            Debug.Log($"{_fullBundleName} count {_bundles.Length}");
            // The loaded assets stay; the bundle itself is unloaded, so that a later start can load
            // it again.
            bundleIn.Unload(false);
            bundleIn = null;
            // Runs after loading, so the version just used is the only one left in the cache.
            TryClearOtherCachedVersions(cachedBundle);
            yield break;
        }

        /// <summary>
        /// Reports Loading when the current version is cached and Download otherwise, before the
        /// request starts.
        /// </summary>
        public void DisplayProcessType(CachedAssetBundle cachedBundle)
        {
            if (Caching.IsVersionCached(cachedBundle))
            {
                ProgressLoadingAssets.UpdateStatus($"Loading: {_fullBundleName}");
                return;
            }
            ProgressLoadingAssets.UpdateStatus($"Download: {_fullBundleName}");
        }

        public T GetObject<T>(byte index) where T : class
        {
            // Returns null when the slot holds an asset of another type or was left empty.
            return _bundles[index] as T;
        }

        public byte GetObjectIndex(string name)
        {
            // Array.IndexOf gives -1 for an unknown name, which the byte cast turns into 255 in an
            // unchecked context; indices above 255 also wrap.
            return (byte)Array.IndexOf(_bundlesName, name);
        }

        public T GetObject<T>(string name) where T : class
        {
            var index = Array.IndexOf(_bundlesName, name);
            return _bundles[index] as T;
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// The resource holds names joined by colons, so Oak:Pine becomes two entries. A missing
        /// resource gives an empty list, and the loader then loads no assets.
        /// </summary>
        protected string[] ReadFileWithNames(string path)
        {
            Debug.Log($"File: {path}");
            var textFile = (TextAsset)Resources.Load(path, typeof(TextAsset));
            if (!textFile)
            {
                Debug.Log($"File: {path} not found");
                return Array.Empty<string>();
            }
            var fileContent = textFile.text;
            Debug.Log($"File content: {fileContent}");
            return fileContent.Split(':');
        }

        /// <summary>
        /// Lists every cached version stored under this bundle's cache name and deletes each one
        /// whose hash differs from the current one. With versions A and B cached and B current,
        /// only A is cleared.
        /// </summary>
        protected void TryClearOtherCachedVersions(CachedAssetBundle cachedBundle)
        {
            var outCachedVersions = new List<Hash128>();
            Caching.GetCachedVersions(cachedBundle.name, outCachedVersions);
            foreach (var cachedVersion in outCachedVersions)
            {
                if (cachedBundle.hash == cachedVersion) continue;
                Caching.ClearCachedVersion(cachedBundle.name, cachedVersion);
            }
        }
        #endregion
    }
}
