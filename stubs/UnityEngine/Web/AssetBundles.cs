// Stand-in for Unity's asset bundles (AssetBundle, AssetBundleManifest, Hash128, CachedAssetBundle,
// Caching, UnityWebRequestAssetBundle, DownloadHandlerAssetBundle); the engine is not available here.
// A bundle is one JSON file: {"assets":{"<name>":<asset>}} where <asset> is {"prefab":{prefab form}},
// {"text":"..."}, {"base64":"..."} (TextAsset bytes, or a PNG/JPEG for a Texture2D/Sprite),
// {"texture":{"width":w,"height":h}} (blank) or {"manifest":{"<bundle name>":"<hash hex>"}}
// (an AssetBundleManifest; Unity names it "AssetBundleManifest" in the manifest bundle).
// Cache: <Application.persistentDataPath>/bundles/<escaped bundle name>/<hash hex>, the bundle file.
// As in Unity, a bundle stays loaded until Unload, and loading one of the same name meanwhile gives no bundle.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine.Networking;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public struct Hash128 : IEquatable<Hash128>
    {
        private readonly ulong _hi;
        private readonly ulong _lo;

        public Hash128(ulong u64_0, ulong u64_1)
        {
            _hi = u64_0;
            _lo = u64_1;
        }

        public bool isValid => _hi != 0 || _lo != 0;

        // Up to 32 hex digits (shorter is padded with zeros); anything else gives the invalid zero hash.
        public static Hash128 Parse(string hashString)
        {
            var s = (hashString ?? "").Trim();
            if (s.Length > 32 || !s.All(Uri.IsHexDigit))
            {
                return default;
            }
            s = s.PadRight(32, '0');
            return new Hash128(ulong.Parse(s.Substring(0, 16), NumberStyles.HexNumber), ulong.Parse(s.Substring(16), NumberStyles.HexNumber));
        }

        public override string ToString() => _hi.ToString("x16") + _lo.ToString("x16");
        public bool Equals(Hash128 other) => _hi == other._hi && _lo == other._lo;
        public override bool Equals(object obj) => obj is Hash128 h && Equals(h);
        public override int GetHashCode() => HashCode.Combine(_hi, _lo);
        public static bool operator ==(Hash128 a, Hash128 b) => a.Equals(b);
        public static bool operator !=(Hash128 a, Hash128 b) => !a.Equals(b);
    }

    public struct CachedAssetBundle
    {
        public CachedAssetBundle(string name, Hash128 hash)
        {
            this.name = name;
            this.hash = hash;
        }

        public string name { get; set; }
        public Hash128 hash { get; set; }
    }

    public static class Caching
    {
        private static string Root => Path.Combine(Application.persistentDataPath, "bundles");

        internal static string PathOf(string name, Hash128 hash) => Path.Combine(Root, Uri.EscapeDataString(name ?? ""), hash.ToString());

        public static bool IsVersionCached(CachedAssetBundle cachedBundle) => File.Exists(PathOf(cachedBundle.name, cachedBundle.hash));

        public static void GetCachedVersions(string assetBundleName, List<Hash128> outCachedVersions)
        {
            outCachedVersions.Clear();
            var dir = Path.Combine(Root, Uri.EscapeDataString(assetBundleName ?? ""));
            if (Directory.Exists(dir))
            {
                outCachedVersions.AddRange(Directory.GetFiles(dir).Select(f => Hash128.Parse(Path.GetFileName(f))).Where(h => h.isValid));
            }
        }

        public static bool ClearCachedVersion(string assetBundleName, Hash128 hash)
        {
            var file = PathOf(assetBundleName, hash);
            if (!File.Exists(file))
            {
                return false;
            }
            File.Delete(file);
            return true;
        }

        internal static void Store(CachedAssetBundle cachedBundle, byte[] data)
        {
            // No size limit or expiration applies here, so every stored version stays until
            // ClearCachedVersion; Unity's cache can evict versions by its expiration delay and
            // storage limit.
            var file = PathOf(cachedBundle.name, cachedBundle.hash);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            var temp = file + "." + Guid.NewGuid().ToString("N") + ".tmp";
            File.WriteAllBytes(temp, data);
            File.Move(temp, file, true);
        }
    }

    public class AssetBundleManifest : Object
    {
        private readonly Dictionary<string, Hash128> _hashes = new Dictionary<string, Hash128>();

        internal AssetBundleManifest(JObject bundles)
        {
            name = "AssetBundleManifest";
            foreach (var p in bundles.Properties())
            {
                _hashes[p.Name] = Hash128.Parse((string)p.Value);
            }
        }

        public Hash128 GetAssetBundleHash(string assetBundleName) => _hashes.TryGetValue(assetBundleName, out var h) ? h : default;
    }

    public class AssetBundle : Object
    {
        private readonly JObject _assets;
        private readonly Dictionary<(string, Type), Object> _loaded = new Dictionary<(string, Type), Object>();

        private AssetBundle(JObject assets)
        {
            _assets = assets;
        }

        // The "assets" object, or null when the data is not a stand-in bundle (safe off the main thread).
        internal static JObject ParseAssets(byte[] data)
        {
            try
            {
                return JObject.Parse(System.Text.Encoding.UTF8.GetString(data))["assets"] as JObject;
            }
            catch (Newtonsoft.Json.JsonException)
            {
                return null;
            }
        }

        internal static readonly HashSet<string> Loaded = new HashSet<string>();

        internal static AssetBundle FromAssets(JObject assets, string bundleName)
        {
            if (assets == null)
            {
                return null;
            }
            if (!Loaded.Add(bundleName))
            {
                Debug.LogError("The AssetBundle '" + bundleName + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            return new AssetBundle(assets) { name = bundleName };
        }

        // Frees the name for a new load; the assets loaded from the bundle stay usable whatever the flag.
        public void Unload(bool unloadAllLoadedObjects) => Loaded.Remove(name);

        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));

        // By exact name, else ignoring case, else by file name without extension (as Unity also accepts).
        public Object LoadAsset(string name, Type type)
        {
            var prop = _assets.Property(name, StringComparison.Ordinal) ?? _assets.Property(name, StringComparison.OrdinalIgnoreCase) ??
                _assets.Properties().FirstOrDefault(p => string.Equals(Path.GetFileNameWithoutExtension(p.Name), name, StringComparison.OrdinalIgnoreCase));
            if (prop == null || !(prop.Value is JObject asset))
            {
                return null;
            }
            if (_loaded.TryGetValue((prop.Name, type), out var done))
            {
                return done;
            }
            var made = Make(asset, type, prop.Name);
            if (made != null && !type.IsInstanceOfType(made))
            {
                made = null;
            }
            _loaded[(prop.Name, type)] = made;
            return made;
        }

        private static Object Make(JObject asset, Type type, string name)
        {
            if (asset["prefab"] is JObject prefab)
            {
                var go = Engine.PrefabFromJson(prefab.ToString());
                return typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : go;
            }
            if (asset["manifest"] is JObject manifest)
            {
                return new AssetBundleManifest(manifest);
            }
            Texture2D texture = null;
            if (asset["texture"] is JObject size)
            {
                texture = new Texture2D((int?)size["width"] ?? 1, (int?)size["height"] ?? 1) { name = name };
            }
            var bytes = asset["base64"] != null ? Convert.FromBase64String((string)asset["base64"]) : null;
            if (bytes != null && (type == typeof(Texture2D) || type == typeof(Texture) || type == typeof(Sprite)))
            {
                texture = new Texture2D(2, 2) { name = name };
                if (!texture.LoadImage(bytes))
                {
                    return null;
                }
            }
            if (texture != null)
            {
                return type == typeof(Sprite) ? Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f)) : texture;
            }
            if (bytes != null)
            {
                return TextAsset.FromBytes(bytes, name);
            }
            return asset["text"] != null ? new TextAsset((string)asset["text"]) { name = name } : null;
        }
    }
}

namespace UnityEngine.Networking
{
    public static class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri) =>
            new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAssetBundle(uri, null));

        // Reads the cached version when it is there (no HTTP); else downloads it and stores it.
        public static UnityWebRequest GetAssetBundle(string uri, CachedAssetBundle cachedAssetBundle, uint crc = 0) =>
            new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAssetBundle(uri, cachedAssetBundle));
    }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        private readonly string _uri;
        private readonly CachedAssetBundle? _cached;
        private JObject _assets;
        private AssetBundle _bundle;

        /// <summary>
        /// The crc argument of GetAssetBundle never reaches this handler, so no CRC is checked;
        /// Unity's request fails when a nonzero CRC does not match. An invalid hash turns caching
        /// off for the request.
        /// </summary>
        public DownloadHandlerAssetBundle(string uri, CachedAssetBundle? cached)
        {
            _uri = uri;
            _cached = cached?.hash.isValid == true ? cached : null;
        }

        /// <summary>
        /// Without a valid cached version the name is the URI, so the same bundle fetched through
        /// two different URIs loads twice here; Unity detects the clash from the bundle's own
        /// files.
        /// </summary>
        private string BundleName => _cached?.name ?? _uri;
        public AssetBundle assetBundle => _bundle ??= AssetBundle.FromAssets(_assets, BundleName);

        public static AssetBundle GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAssetBundle)?.assetBundle;

        internal bool TryLoadFromCache()
        {
            if (_cached == null || !Caching.IsVersionCached(_cached.Value))
            {
                return false;
            }
            var data = File.ReadAllBytes(Caching.PathOf(_cached.Value.name, _cached.Value.hash));
            _assets = AssetBundle.ParseAssets(data);
            if (_assets == null)
            {
                Caching.ClearCachedVersion(_cached.Value.name, _cached.Value.hash);
                return false;
            }
            base.Receive(data);
            return true;
        }

        internal override string Receive(byte[] body)
        {
            base.Receive(body);
            _assets = AssetBundle.ParseAssets(body);
            if (_assets == null)
            {
                return "Failed to decompress data for the AssetBundle '" + _uri + "'.";
            }
            if (_cached != null)
            {
                Caching.Store(_cached.Value, body);
            }
            return null;
        }
    }
}
