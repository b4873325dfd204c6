// Stand-in for Unity's rendering types: textures, sprites, materials, meshes, renderers, camera, lights, particles, audio (engine not available here).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32 = 4,
        ARGB32 = 5,
    }

    public enum FilterMode
    {
        Bilinear,
    }

    public enum TextureWrapMode
    {
        Clamp,
    }

    public class Texture : Object
    {
        internal int w;
        internal int h;

        public virtual int width
        {
            get => w;
            set => w = value;
        }

        public virtual int height
        {
            get => h;
            set => h = value;
        }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        private byte[] _rgba;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false)
        {
        }

        /// <summary>
        /// The mipChain and linear arguments are ignored in this stub, unlike Unity, which creates
        /// mip levels and picks a color space from them. Pixels here start as a zeroed RGBA buffer
        /// whatever the format.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            format = textureFormat;
            SetRawRgba(width, height, null);
        }

        public TextureFormat format { get; private set; }

        public void SetRawRgba(int width, int height, byte[] rgba)
        {
            w = Math.Max(0, width);
            h = Math.Max(0, height);
            _rgba = rgba ?? new byte[w * h * 4];
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, name = texture?.name ?? "" };
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// In this stub any name yields a new Shader, so the result is never null, unlike Unity,
        /// which returns null when no shader of that name exists.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        private Dictionary<string, object> _props = new Dictionary<string, object>();
        private Shader _shader;

        public Material(Shader shader)
        {
            _shader = shader;
            name = shader?.name ?? "";
        }

        public Material(Material source)
        {
            _shader = source?._shader;
            name = source?.name ?? "";
            if (source != null)
            {
                _props = new Dictionary<string, object>(source._props);
            }
        }

        internal Material() : this(Shader.Find("Standard"))
        {
        }

        public Shader shader
        {
            get => _shader ??= Shader.Find("Standard");
            set => _shader = value;
        }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public Vector2 mainTextureOffset
        {
            get => GetTextureOffset("_MainTex");
            set => SetTextureOffset("_MainTex", value);
        }

        private T Get<T>(string key, T fallback) => _props.TryGetValue(key, out var v) && v is T t ? t : fallback;

        public void SetColor(string n, Color value) => _props[n] = value;
        public Color GetColor(string n) => Get(n, n == "_Color" ? Color.white : Color.black);
        public void SetTexture(string n, Texture value) => _props[n] = value;
        public void SetTextureOffset(string n, Vector2 value) => _props[n + "_ST_O"] = value;
        public Vector2 GetTextureOffset(string n) => Get(n + "_ST_O", Vector2.zero);

        public void Lerp(Material start, Material end, float t)
        {
            foreach (var key in start._props.Keys.Union(end._props.Keys))
            {
                start._props.TryGetValue(key, out var a);
                end._props.TryGetValue(key, out var b);
                if (a is Color ca && b is Color cb)
                {
                    _props[key] = Color.Lerp(ca, cb, t);
                }
                else if (a is float fa && b is float fb)
                {
                    _props[key] = Mathf.Lerp(fa, fb, t);
                }
                else
                {
                    _props[key] = t < 0.5f ? a ?? b : b ?? a;
                }
            }
        }
    }

    /// <summary>
    /// Mesh here holds only bounds, which default to a unit box at the origin. In Unity a new Mesh
    /// has vertices and triangles, and its empty bounds have zero size.
    /// </summary>
    public class Mesh : Object
    {
        public Bounds bounds { get; set; } = new Bounds(Vector3.zero, Vector3.one);
    }

    public class TextAsset : Object
    {
        private readonly byte[] _bytes;

        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            _bytes = System.Text.Encoding.UTF8.GetBytes(text ?? "");
        }

        public TextAsset(byte[] bytes)
        {
            _bytes = bytes ?? new byte[0];
        }

        public static TextAsset FromBytes(byte[] bytes, string name = "") => new TextAsset(bytes) { name = name };

        public string text
        {
            get
            {
                var s = System.Text.Encoding.UTF8.GetString(_bytes);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }

        public byte[] bytes => _bytes;
        public override string ToString() => text;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Renderer : Component
    {
        private Material[] _shared = new Material[0];
        [NonSerialized] private bool _instanced;

        public Material sharedMaterial
        {
            get => _shared.Length > 0 ? _shared[0] : null;
            set
            {
                _shared = new[] { value };
                _instanced = false;
            }
        }

        public Material material
        {
            get
            {
                if (_shared.Length == 0 || _shared[0] == null)
                {
                    _shared = new[] { new Material(Shader.Find("Standard")) };
                    _instanced = true;
                }
                Instance();
                return _shared[0];
            }
            set => sharedMaterial = value;
        }

        private void Instance()
        {
            if (!_instanced)
            {
                _shared = _shared.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray();
                _instanced = true;
            }
        }

        public virtual Bounds bounds
        {
            get
            {
                var mf = GetComponent<MeshFilter>();
                var local = mf != null && mf.sharedMesh != null ? mf.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.one);
                return Physics.WorldBounds(transform, local.center, local.size);
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class Camera : Behaviour
    {
        private static Camera _main;

        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public float depth;

        public static Camera main
        {
            get
            {
                if (_main == null || !_main.isActiveAndEnabled)
                {
                    _main = FindObjectsOfType<Camera>().Where(c => c.enabled && c.CompareTag("MainCamera")).OrderBy(c => c.depth).FirstOrDefault();
                }
                return _main;
            }
        }

        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public float aspect => pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight;

        public Ray ScreenPointToRay(Vector3 pos)
        {
            var vx = pos.x / Math.Max(1, pixelWidth) * 2f - 1f;
            var vy = pos.y / Math.Max(1, pixelHeight) * 2f - 1f;
            var t = transform;
            if (orthographic)
            {
                var o = t.position + t.right * (vx * orthographicSize * aspect) + t.up * (vy * orthographicSize);
                return new Ray(o + t.forward * nearClipPlane, t.forward);
            }
            var tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Ray(t.position, t.rotation * new Vector3(vx * tan * aspect, vy * tan, 1f));
        }

        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            var local = transform.InverseTransformDirection(world - transform.position);
            var z = Math.Abs(local.z) < 1e-6f ? 1e-6f : local.z;
            var sy = orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector3((local.x / (sy * aspect) + 1f) * 0.5f * pixelWidth, (local.y / sy + 1f) * 0.5f * pixelHeight, local.z);
        }
    }

    public class Light : Behaviour
    {
        public float intensity = 1f;
        public Color color = Color.white;
    }

    public class AudioSource : Behaviour
    {
        public bool isPlaying { get; private set; }
        /// <summary>
        /// In this stub Play only sets a flag that never clears, and there is no clip. In Unity,
        /// isPlaying becomes false when the clip ends.
        /// </summary>
        public void Play() => isPlaying = true;
    }

    public class TextMesh : Component
    {
        public string text = "";
    }

    public class TerrainData : Object
    {
        public Vector3 size = new Vector3(1000, 600, 1000);
    }

    public class Terrain : Behaviour
    {
        public TerrainData terrainData = new TerrainData();
    }

    [Serializable]
    public struct LOD
    {
        public float screenRelativeTransitionHeight;
        public Renderer[] renderers;

        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
        {
            this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
            this.renderers = renderers;
        }
    }

    public class LODGroup : Component
    {
        private LOD[] _lods = new LOD[0];

        public float size { get; set; } = 1f;
        public void SetLODs(LOD[] lods) => _lods = lods == null ? new LOD[0] : (LOD[])lods.Clone();

        public void RecalculateBounds()
        {
            var rs = _lods.SelectMany(l => l.renderers ?? new Renderer[0]).Where(r => r != null).ToArray();
            if (rs.Length > 0)
            {
                var b = rs[0].bounds;
                foreach (var r in rs)
                {
                    b.Encapsulate(r.bounds);
                }
                size = Mathf.Max(b.size.x, b.size.y, b.size.z);
            }
        }
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<int, object> _params = new Dictionary<int, object>();
        private readonly HashSet<int> _triggers = new HashSet<int>();

        public static int StringToHash(string name)
        {
            unchecked
            {
                var h = (int)2166136261;
                foreach (var ch in name ?? "")
                {
                    h = (h ^ ch) * 16777619;
                }
                return h;
            }
        }

        public void SetFloat(int id, float value) => _params[id] = value;
        public float GetFloat(int id) => _params.TryGetValue(id, out var v) && v is float f ? f : 0f;
        public void SetBool(int id, bool value) => _params[id] = value;
        public bool GetBool(int id) => _params.TryGetValue(id, out var v) && v is bool b && b;
        public void SetTrigger(int id) => _triggers.Add(id);
    }

    public class ParticleSystem : Component
    {
        private readonly EmissionModule _emission = new EmissionModule();
        private readonly ShapeModule _shape = new ShapeModule();

        public float duration = 5f;
        public bool loop = true;
        public EmissionModule emission => _emission;
        public ShapeModule shape => _shape;

        public bool IsAlive() => IsAlive(true);

        /// <summary>
        /// In this stub a system counts as alive while it loops or while Time.time, measured from
        /// the start, is below duration. Unity instead checks whether the system is still emitting
        /// or has live particles.
        /// </summary>
        public bool IsAlive(bool withChildren)
        {
            var alive = loop || Time.time < duration;
            return alive || (withChildren && GetComponentsInChildren<ParticleSystem>().Any(p => p != this && p.IsAlive(false)));
        }

        public struct MinMaxCurve
        {
            public float constant;

            public MinMaxCurve(float constant)
            {
                this.constant = constant;
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        [Serializable]
        public class EmissionModule
        {
            public MinMaxCurve rateOverTime { get; set; } = 10f;

            public float rateOverTimeMultiplier
            {
                get => rateOverTime.constant;
                set => rateOverTime = value;
            }
        }

        [Serializable]
        public class ShapeModule
        {
            public SkinnedMeshRenderer skinnedMeshRenderer { get; set; }
        }
    }
}
