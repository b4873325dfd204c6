// Stand-in for Unity's Resources, PlayerPrefs, JsonUtility and SceneManager (engine not available here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> Cache = new Dictionary<string, Object>();

        internal static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type type)
        {
            var full = Path.Combine(Root, path.Replace('\\', '/'));
            var folder = Path.GetDirectoryName(full);
            var file = Path.GetFileName(full);
            if (folder == null || !Directory.Exists(folder))
            {
                return null;
            }
            // Unity's Resources.Load wants the path without an extension and gives null when one
            // is given; this stub also matches a file by its full name, extension included.
            var candidates = Directory.GetFiles(folder)
                .Where(f => !f.EndsWith(".meta", StringComparison.Ordinal) && (Path.GetFileNameWithoutExtension(f) == file || Path.GetFileName(f) == file))
                .OrderBy(f => f)
                .ToList();
            if (candidates.Count == 0)
            {
                return null;
            }
            var key = folder + "/" + file + "|" + Engine.AssetKind(type);
            lock (Cache)
            {
                if (Cache.TryGetValue(key, out var cached) && cached != null)
                {
                    return Engine.Narrow(cached, type);
                }
                var loaded = Engine.LoadAssetFile(candidates, type, file);
                if (loaded != null)
                {
                    Cache[key] = loaded;
                }
                return Engine.Narrow(loaded, type);
            }
        }

        internal static void ClearCache()
        {
            lock (Cache)
            {
                Cache.Clear();
            }
        }
    }

    public static class PlayerPrefs
    {
        private static JObject _data;
        private static string _path;

        private static JObject Data
        {
            get
            {
                // Values live in a JSON file under Engine.DataDir here, not in the platform store
                // Unity uses, such as the registry on Windows.
                var path = Path.Combine(Engine.DataDir, "playerprefs.json");
                if (_data == null || path != _path)
                {
                    _path = path;
                    try
                    {
                        _data = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning("PlayerPrefs file unreadable, starting empty: " + e.Message);
                        _data = new JObject();
                    }
                }
                return _data;
            }
        }

        public static bool HasKey(string key) => Data.ContainsKey(key);
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Data[key] is JValue { Type: JTokenType.String } v ? (string)v : defaultValue;
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Data[key] is JValue { Type: JTokenType.Integer } v ? (int)v : defaultValue;
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) => Data[key] is JValue { Type: JTokenType.Float } v ? (float)v : defaultValue;

        public static void SetString(string key, string value) => Set(key, new JValue(value ?? ""));
        public static void SetInt(string key, int value) => Set(key, new JValue(value));
        public static void SetFloat(string key, float value) => Set(key, new JValue((double)value));
        public static void DeleteKey(string key)
        {
            Data.Remove(key);
            Save();
        }

        /// <summary>
        /// Every set or delete writes the file at once here; Unity keeps changes in memory until
        /// Save is called or the application quits.
        /// </summary>
        private static void Set(string key, JValue value)
        {
            Data[key] = value;
            Save();
        }

        public static void Save()
        {
            var data = Data;
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, data.ToString(Formatting.Indented));
        }

        internal static void Reload() => _data = null;
    }

    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        };

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            return JsonConvert.DeserializeObject(json, type, Settings);
        }

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint) => obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, Settings);

        private sealed class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                return Engine.SerializedFields(objectType).Cast<MemberInfo>().ToList();
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = true;
                p.Writable = true;
                return p;
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene : IEquatable<Scene>
    {
        internal Scene(int index)
        {
            buildIndex = index;
        }

        public int buildIndex { get; }
        public bool Equals(Scene o) => buildIndex == o.buildIndex;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => buildIndex;
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene(Engine.ActiveSceneIndex);
        public static void LoadScene(int sceneBuildIndex) => Engine.RequestScene(sceneBuildIndex);
    }
}
