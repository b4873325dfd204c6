// Stand-in for Unity's asset side (engine not available here): Instantiate cloning, serialized-field rules, blank placeholders, prefab/asset JSON and Resources files.
// Prefab form: {"name","components":[{"type":"<full name>","fields":{...}}],"children":[...]}; {"ref":"A/B"} is the object at that path.
// A persistent listener, as the inspector wires a Button's or Toggle's event: "onClick":{"_persistentCalls":[{"target":{"ref":"A"},
// "method":"Apply"}]}; the target's component with a method of the event's signature is called; a clone's calls target the clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;
using StbImageSharp;

namespace UnityEngine.StandIn
{
    public static partial class Engine
    {
        private const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private static readonly Assembly EngineAssembly = typeof(Object).Assembly;
        private static readonly Dictionary<string, Type> Types = new Dictionary<string, Type>();

        public static GameObject CreatePrefab(string name, params Type[] components)
        {
            BuildingAssets++;
            try
            {
                var g = new GameObject(name);
                Transform.SwapToRect(g);
                foreach (var t in components)
                {
                    g.AddComponent(t);
                }
                FillTree(g, new HashSet<(object, string)>());
                return g;
            }
            finally
            {
                BuildingAssets--;
            }
        }

        public static GameObject PrefabFromJson(string json) => BuildPrefab(JObject.Parse(json), null);

        internal static bool LoadImageInto(Texture2D texture, byte[] data)
        {
            try
            {
                var img = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
                var rgba = new byte[img.Width * img.Height * 4];
                var row = img.Width * 4;
                for (var y = 0; y < img.Height; y++)
                {
                    Buffer.BlockCopy(img.Data, y * row, rgba, (img.Height - 1 - y) * row, row);
                }
                texture.SetRawRgba(img.Width, img.Height, rgba);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        internal static Type FindType(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            lock (Types)
            {
                if (Types.TryGetValue(name, out var known))
                {
                    return known;
                }
                var found = AppDomain.CurrentDomain.GetAssemblies().SelectMany(LoadableTypes)
                    .FirstOrDefault(t => t.FullName == name || t.FullName?.Replace('+', '.') == name);
                found ??= System.Type.GetType(name + ", NorsaVio", false);
                if (found != null)
                {
                    Types[name] = found;
                }
                return found;
            }
        }

        private static IEnumerable<Type> LoadableTypes(Assembly a)
        {
            try
            {
                return a.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        internal static object CreateInstance(Type t)
        {
            try
            {
                return Activator.CreateInstance(t, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(t);
            }
        }

        private static bool IsEngineBase(Type x) => x == typeof(Object) || x == typeof(Component) || x == typeof(Behaviour) || x == typeof(MonoBehaviour) || x == typeof(ScriptableObject) || x == typeof(Transform) || x == typeof(object) || x == typeof(ValueType);

        internal static bool IsSerialized(FieldInfo f) => !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));

        internal static IEnumerable<FieldInfo> SerializedFields(Type t)
        {
            var chain = new List<Type>();
            for (var x = t; x != null && !IsEngineBase(x); x = x.BaseType)
            {
                chain.Insert(0, x);
            }
            return chain.SelectMany(x => x.GetFields(Declared)).Where(IsSerialized).ToArray();
        }

        private static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        private static bool UnitySerializable(Type t, int depth = 0)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.IsArray)
            {
                return depth == 0 && t.GetArrayRank() == 1 && UnitySerializable(t.GetElementType(), 1);
            }
            if (IsList(t))
            {
                return depth == 0 && UnitySerializable(t.GetGenericArguments()[0], 1);
            }
            if (t.IsAbstract || t.IsInterface || t.ContainsGenericParameters || typeof(Delegate).IsAssignableFrom(t) || t.Namespace?.StartsWith("System", StringComparison.Ordinal) == true)
            {
                return false;
            }
            return t.IsDefined(typeof(SerializableAttribute), false) || (t.IsValueType && t.Assembly == EngineAssembly);
        }

        private static bool IsPlainSerializableClass(Type t) => t.IsClass && !typeof(Object).IsAssignableFrom(t) && !t.IsArray && !IsList(t) && t != typeof(string) && UnitySerializable(t);

        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (Object.IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            var src = original as GameObject ?? (original as Component)?.go;
            if (src == null)
            {
                return CloneAsset(original);
            }
            // Unlike Unity, where Instantiate without a parent always puts the clone into the
            // active scene, a clone made here while an asset is being built (BuildingAssets above
            // zero) and given no parent stays outside the scene, so it is neither added as a root
            // nor activated.
            var toScene = parent != null ? parent.go.inScene : BuildingAssets == 0;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var root = CloneTree(src, map, toScene);
            root.name = src.name + "(Clone)";
            foreach (var pair in map.ToArray())
            {
                if (pair.Key is Component c)
                {
                    CopyFields(c, pair.Value, c.GetType(), map, 0);
                }
            }
            var t = root.tr;
            if (parent != null)
            {
                t.parentTr = parent;
                parent.children.Add(t);
            }
            else if (toScene)
            {
                AddRoot(root, true);
            }
            if (position.HasValue)
            {
                t.rotation = rotation ?? Quaternion.identity;
                t.position = position.Value;
            }
            else if (parent == null || worldStays)
            {
                t.rotation = src.tr.rotation;
                t.position = src.tr.position;
                if (parent != null)
                {
                    var ls = src.tr.lossyScale;
                    var ps = parent.lossyScale;
                    t.localScale = new Vector3(ps.x == 0 ? ls.x : ls.x / ps.x, ps.y == 0 ? ls.y : ls.y / ps.y, ps.z == 0 ? ls.z : ls.z / ps.z);
                }
            }
            if (toScene && root.activeInHierarchy)
            {
                Activate(root);
            }
            return map[original];
        }

        private static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, bool scene)
        {
            var g = new GameObject(src.name, false) { layer = src.layer, tag = src.tag };
            g.inScene = scene;
            g.activeSelfFlag = src.activeSelfFlag;
            map[src] = g;
            if (src.tr is RectTransform)
            {
                Transform.SwapToRect(g);
            }
            g.tr.localPosition = src.tr.localPosition;
            g.tr.localRot = src.tr.localRot;
            g.tr.localScale = src.tr.localScale;
            map[src.tr] = g.tr;
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed)
                {
                    continue;
                }
                var n = (Component)CreateInstance(c.GetType());
                g.Attach(n);
                if (c is Behaviour b)
                {
                    ((Behaviour)n).enabledFlag = b.enabledFlag;
                }
                map[c] = n;
            }
            foreach (var child in src.tr.children)
            {
                if (child.destroyed)
                {
                    continue;
                }
                var cg = CloneTree(child.go, map, scene);
                cg.tr.parentTr = g.tr;
                g.tr.children.Add(cg.tr);
            }
            return g;
        }

        private static Object CloneAsset(Object original)
        {
            Object copy;
            if (original is Material m)
            {
                copy = new Material(m);
            }
            else
            {
                copy = (Object)CreateInstance(original.GetType());
                CopyFields(original, copy, original.GetType(), new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance), 0);
            }
            copy.name = original.name + "(Clone)";
            return copy;
        }

        private static void CopyFields(object src, object dst, Type type, Dictionary<Object, Object> map, int depth)
        {
            for (var x = type; x != null && !IsEngineBase(x); x = x.BaseType)
            {
                foreach (var f in x.GetFields(Declared))
                {
                    if (f.IsStatic || f.IsLiteral || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType))
                    {
                        continue;
                    }
                    var v = f.GetValue(src);
                    if ((IsSerialized(f) || x.Assembly == EngineAssembly) && UnitySerializable(f.FieldType))
                    {
                        f.SetValue(dst, CopyValue(v, map, depth));
                    }
                    else if (v is Object o)
                    {
                        f.SetValue(dst, map.TryGetValue(o, out var mapped) ? mapped : o);
                    }
                    else if (v != null && (v.GetType().IsValueType || v is string || !(v is IEnumerable || v is Delegate)))
                    {
                        f.SetValue(dst, v);
                    }
                }
            }
        }

        private static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null || v is string || v is Delegate)
            {
                return v is Delegate ? null : v;
            }
            if (v is Object o)
            {
                return map.TryGetValue(o, out var mapped) ? mapped : o;
            }
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || depth > 10)
            {
                return v;
            }
            if (v is Array arr)
            {
                var et = t.GetElementType();
                if (et.IsPrimitive)
                {
                    return arr.Clone();
                }
                var copy = Array.CreateInstance(et, arr.Length);
                for (var i = 0; i < arr.Length; i++)
                {
                    copy.SetValue(CopyValue(arr.GetValue(i), map, depth + 1), i);
                }
                return copy;
            }
            if (IsList(t))
            {
                var list = (IList)Activator.CreateInstance(t);
                if (!typeof(Delegate).IsAssignableFrom(t.GetGenericArguments()[0]))
                {
                    foreach (var e in (IList)v)
                    {
                        list.Add(CopyValue(e, map, depth + 1));
                    }
                }
                return list;
            }
            if (!UnitySerializable(t) || (t.IsValueType && !HasReferenceFields(t)))
            {
                return v;
            }
            var inst = CreateInstance(t);
            CopyFields(v, inst, t, map, depth + 1);
            return inst;
        }

        private static readonly Dictionary<Type, bool> RefFields = new Dictionary<Type, bool>();

        private static bool HasReferenceFields(Type t)
        {
            lock (RefFields)
            {
                if (!RefFields.TryGetValue(t, out var r))
                {
                    r = t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Any(f => !f.FieldType.IsPrimitive && !f.FieldType.IsEnum && (!f.FieldType.IsValueType || HasReferenceFields(f.FieldType)));
                    RefFields[t] = r;
                }
                return r;
            }
        }

        private static void FillTree(GameObject g, HashSet<(object, string)> given)
        {
            var all = new List<GameObject>();
            Walk(g, all.Add);
            foreach (var x in all)
            {
                foreach (var c in x.components.ToArray())
                {
                    if (!(c is Transform))
                    {
                        Fill(c, x.inScene ? null : x, new List<Type> { c.GetType() }, given);
                    }
                }
            }
        }

        private static void Fill(object target, GameObject owner, List<Type> chain, HashSet<(object, string)> given)
        {
            if (chain.Count > 6)
            {
                return;
            }
            foreach (var f in SerializedFields(target.GetType()))
            {
                var ft = f.FieldType;
                var v = f.GetValue(target);
                if (given.Contains((target, f.Name)) && (v == null || v is Object))
                {
                    continue;
                }
                if (v is IList items && (ft.IsArray || IsList(ft)))
                {
                    // Data that sets a length gets a placeholder for each empty element, as for single fields.
                    var et = ft.IsArray ? ft.GetElementType() : ft.GetGenericArguments()[0];
                    // Unity keeps null Object elements of a serialized array or list null; here,
                    // game-declared GameObject and Component element slots are given placeholders
                    // instead.
                    for (var i = 0; i < items.Count; i++)
                    {
                        if (items[i] == null && et == typeof(GameObject) && f.DeclaringType.Assembly != EngineAssembly)
                        {
                            items[i] = BlankObject(owner, f.Name + i);
                        }
                        else if (items[i] == null && typeof(Component).IsAssignableFrom(et) && f.DeclaringType.Assembly != EngineAssembly && Concrete(et) is Type ct && !chain.Contains(ct))
                        {
                            items[i] = BlankComponent(owner, f.Name + i, ct, chain, given);
                        }
                        else if (items[i] != null && IsPlainSerializableClass(et) && !chain.Contains(et))
                        {
                            chain.Add(et);
                            Fill(items[i], owner, chain, given);
                            chain.RemoveAt(chain.Count - 1);
                        }
                    }
                    continue;
                }
                if (v != null && !(v is Object))
                {
                    if (IsPlainSerializableClass(ft) && !chain.Contains(ft))
                    {
                        chain.Add(ft);
                        Fill(v, owner, chain, given);
                        chain.RemoveAt(chain.Count - 1);
                    }
                    continue;
                }
                if (v is Object existing && !Object.IsNull(existing))
                {
                    continue;
                }
                var name = f.Name.StartsWith("<", StringComparison.Ordinal) ? f.Name.Substring(1, f.Name.IndexOf('>') - 1) : f.Name;
                var ownedByGame = f.DeclaringType.Assembly != EngineAssembly;
                object blank = null;
                if (ft == typeof(string))
                {
                    blank = "";
                }
                else if (ft.IsArray)
                {
                    blank = Array.CreateInstance(ft.GetElementType(), 0);
                }
                else if (IsList(ft))
                {
                    blank = Activator.CreateInstance(ft);
                }
                else if (ft == typeof(GameObject) && ownedByGame)
                {
                    blank = BlankObject(owner, name);
                }
                else if (typeof(Component).IsAssignableFrom(ft) && ownedByGame)
                {
                    var concrete = Concrete(ft);
                    if (concrete != null && !chain.Contains(concrete))
                    {
                        blank = BlankComponent(owner, name, concrete, chain, given);
                    }
                }
                else if (ft == typeof(Texture) || ft == typeof(Texture2D))
                {
                    blank = new Texture2D(2, 2) { name = name };
                }
                else if (ft == typeof(Sprite))
                {
                    blank = Sprite.Create(new Texture2D(2, 2) { name = name }, new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f));
                }
                else if (ft == typeof(Material))
                {
                    blank = new Material(Shader.Find("Standard")) { name = name };
                }
                else if (ft == typeof(Mesh))
                {
                    blank = new Mesh { name = name };
                }
                else if (IsPlainSerializableClass(ft) && !chain.Contains(ft))
                {
                    blank = CreateInstance(ft);
                    chain.Add(ft);
                    Fill(blank, owner, chain, given);
                    chain.RemoveAt(chain.Count - 1);
                }
                if (blank != null)
                {
                    f.SetValue(target, blank);
                }
            }
        }

        private static Type Concrete(Type t)
        {
            if (!t.IsAbstract && !t.ContainsGenericParameters)
            {
                return t;
            }
            return t.Assembly.GetTypes().Where(x => t.IsAssignableFrom(x) && !x.IsAbstract && !x.ContainsGenericParameters).OrderBy(x => x.FullName).FirstOrDefault();
        }

        private static GameObject BlankObject(GameObject owner, string name)
        {
            BuildingAssets++;
            try
            {
                var g = new GameObject(name);
                Transform.SwapToRect(g);
                if (owner != null)
                {
                    g.tr.parentTr = owner.tr;
                    owner.tr.children.Add(g.tr);
                }
                return g;
            }
            finally
            {
                BuildingAssets--;
            }
        }

        private static Component BlankComponent(GameObject owner, string name, Type type, List<Type> chain, HashSet<(object, string)> given)
        {
            var g = BlankObject(owner, name);
            BuildingAssets++;
            try
            {
                var c = type == typeof(Transform) ? g.tr : g.AddComponent(type);
                chain.Add(type);
                foreach (var comp in g.components.ToArray())
                {
                    if (!(comp is Transform))
                    {
                        Fill(comp, g, chain, given);
                    }
                }
                chain.RemoveAt(chain.Count - 1);
                return c;
            }
            finally
            {
                BuildingAssets--;
            }
        }

        private sealed class Ctx
        {
            public GameObject Root;
            public readonly HashSet<(object, string)> Given = new HashSet<(object, string)>();
            public readonly List<(object target, JObject fields)> Pending = new List<(object, JObject)>();
        }

        private static GameObject BuildPrefab(JObject j, string fallbackName)
        {
            BuildingAssets++;
            try
            {
                var ctx = new Ctx();
                ctx.Root = BuildNode(j, ctx);
                if (j["name"] == null && fallbackName != null)
                {
                    ctx.Root.name = fallbackName;
                }
                foreach (var (target, fields) in ctx.Pending)
                {
                    ApplyFields(target, fields, ctx);
                }
                FillTree(ctx.Root, ctx.Given);
                return ctx.Root;
            }
            finally
            {
                BuildingAssets--;
            }
        }

        private static GameObject BuildNode(JObject j, Ctx ctx)
        {
            var g = new GameObject((string)j["name"] ?? "GameObject");
            if (j["layer"] is JToken layer)
            {
                g.layer = layer.Type == JTokenType.String ? LayerMask.NameToLayer((string)layer) : (int)layer;
            }
            if (j["tag"] != null)
            {
                g.tag = (string)j["tag"];
            }
            if (j["active"] != null)
            {
                g.activeSelfFlag = (bool)j["active"];
            }
            var added = new HashSet<Component>();
            foreach (var cj in (j["components"] as JArray ?? new JArray()).OfType<JObject>())
            {
                var type = FindType((string)cj["type"]);
                if (type == null || !typeof(Component).IsAssignableFrom(type))
                {
                    Debug.LogWarning("Prefab '" + g.name + "': unknown component type '" + cj["type"] + "'.");
                    continue;
                }
                Component c;
                if (typeof(Transform).IsAssignableFrom(type))
                {
                    c = type == typeof(RectTransform) ? g.AddComponent<RectTransform>() : g.tr;
                }
                else
                {
                    c = g.components.FirstOrDefault(x => x.GetType() == type && !added.Contains(x)) ?? g.AddComponent(type);
                }
                if (c == null)
                {
                    continue;
                }
                added.Add(c);
                if (cj["fields"] is JObject fields)
                {
                    ctx.Pending.Add((c, fields));
                }
            }
            if (j["position"] is JArray p)
            {
                g.tr.localPosition = (Vector3)ReadVector(p, typeof(Vector3));
            }
            if (j["euler"] is JArray e)
            {
                g.tr.localRot = Quaternion.Euler((Vector3)ReadVector(e, typeof(Vector3)));
            }
            if (j["scale"] is JArray s)
            {
                g.tr.localScale = (Vector3)ReadVector(s, typeof(Vector3));
            }
            foreach (var child in (j["children"] as JArray ?? new JArray()).OfType<JObject>())
            {
                var cg = BuildNode(child, ctx);
                if (g.tr is RectTransform && !(cg.tr is RectTransform))
                {
                    Transform.SwapToRect(cg);
                }
                cg.tr.parentTr = g.tr;
                g.tr.children.Add(cg.tr);
            }
            return g;
        }

        private static Object BuildAsset(JObject j, Type type, Ctx outer)
        {
            var t = FindType((string)j["type"]) ?? type;
            if (t == null || t.IsAbstract || !typeof(Object).IsAssignableFrom(t) || (type != null && !type.IsAssignableFrom(t)))
            {
                Debug.LogWarning("Asset type '" + (j["type"] ?? type?.FullName) + "' can't be made here.");
                return null;
            }
            BuildingAssets++;
            try
            {
                var ctx = new Ctx { Root = outer?.Root };
                var asset = (Object)CreateInstance(t);
                asset.name = (string)j["name"] ?? t.Name;
                if (j["fields"] is JObject fields)
                {
                    ApplyFields(asset, fields, ctx);
                }
                Fill(asset, null, new List<Type> { t }, ctx.Given);
                return asset;
            }
            finally
            {
                BuildingAssets--;
            }
        }

        private static void ApplyFields(object target, JObject fields, Ctx ctx)
        {
            foreach (var prop in fields.Properties())
            {
                FieldInfo field = null;
                PropertyInfo property = null;
                for (var x = target.GetType(); x != null && field == null && property == null; x = x.BaseType)
                {
                    field = x.GetField(prop.Name, Declared);
                    property = field == null ? x.GetProperty(prop.Name, Declared) : null;
                    if (property != null && !property.CanWrite)
                    {
                        property = null;
                    }
                }
                if (field == null && property == null)
                {
                    Debug.LogWarning(target.GetType().FullName + " has no field '" + prop.Name + "' to set from data.");
                    continue;
                }
                var type = field?.FieldType ?? property.PropertyType;
                try
                {
                    var current = field != null ? field.GetValue(target) : property.CanRead ? property.GetValue(target) : null;
                    var value = ReadValue(prop.Value, type, current, ctx);
                    if (field != null)
                    {
                        field.SetValue(target, value);
                    }
                    else
                    {
                        property.SetValue(target, value);
                    }
                    ctx.Given.Add((target, prop.Name));
                }
                catch (Exception e)
                {
                    Debug.LogWarning(target.GetType().FullName + "." + prop.Name + ": bad value " + prop.Value.ToString(Newtonsoft.Json.Formatting.None) + " (" + e.Message + ")");
                }
            }
        }

        private static object ReadVector(JArray a, Type t)
        {
            float F(int i) => i < a.Count ? (float)a[i] : 0f;
            if (t == typeof(Vector2))
            {
                return new Vector2(F(0), F(1));
            }
            if (t == typeof(Vector3))
            {
                return new Vector3(F(0), F(1), F(2));
            }
            if (t == typeof(Vector4))
            {
                return new Vector4(F(0), F(1), F(2), F(3));
            }
            if (t == typeof(Quaternion))
            {
                return a.Count == 3 ? Quaternion.Euler(F(0), F(1), F(2)) : new Quaternion(F(0), F(1), F(2), F(3));
            }
            if (t == typeof(Color))
            {
                return new Color(F(0), F(1), F(2), a.Count > 3 ? F(3) : 1f);
            }
            if (t == typeof(Color32))
            {
                return new Color32((byte)F(0), (byte)F(1), (byte)F(2), (byte)(a.Count > 3 ? F(3) : 255));
            }
            if (t == typeof(Vector2Int))
            {
                return new Vector2Int((int)F(0), (int)F(1));
            }
            if (t == typeof(Rect))
            {
                return new Rect(F(0), F(1), F(2), F(3));
            }
            if (t == typeof(Keyframe))
            {
                return new Keyframe(F(0), F(1));
            }
            return null;
        }

        private static object ReadValue(JToken tok, Type t, object current, Ctx ctx)
        {
            if (tok.Type == JTokenType.Null)
            {
                return t.IsValueType ? Activator.CreateInstance(t) : null;
            }
            var u = Nullable.GetUnderlyingType(t) ?? t;
            if (tok is JObject o && (o["ref"] != null || o["resource"] != null || o["prefab"] != null))
            {
                if (o["ref"] != null)
                {
                    return ResolveRef((string)o["ref"], u, ctx);
                }
                if (o["resource"] != null)
                {
                    return Narrow(Resources.Load((string)o["resource"], LoadTypeFor(u)), u);
                }
                return Narrow(BuildPrefab((JObject)o["prefab"], null), u);
            }
            if (tok is JArray a && ReadVector(a, u) is object vec)
            {
                return vec;
            }
            if (u.IsEnum)
            {
                return tok.Type == JTokenType.String ? Enum.Parse(u, (string)tok, true) : Enum.ToObject(u, (long)tok);
            }
            if (u == typeof(LayerMask))
            {
                return tok.Type == JTokenType.String ? (LayerMask)LayerMask.GetMask(((string)tok).Split(',').Select(x => x.Trim()).ToArray()) : (LayerMask)(int)tok;
            }
            if (u == typeof(AnimationCurve) && tok is JArray keys)
            {
                return new AnimationCurve(keys.Select(k => k is JArray ka ? (Keyframe)ReadVector(ka, typeof(Keyframe)) : k.ToObject<Keyframe>()).ToArray());
            }
            if (u.IsArray && tok is JArray arr)
            {
                var et = u.GetElementType();
                var result = Array.CreateInstance(et, arr.Count);
                for (var i = 0; i < arr.Count; i++)
                {
                    result.SetValue(ReadValue(arr[i], et, null, ctx), i);
                }
                return result;
            }
            if (IsList(u) && tok is JArray items)
            {
                var et = u.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(u);
                foreach (var item in items)
                {
                    list.Add(ReadValue(item, et, null, ctx));
                }
                return list;
            }
            if (typeof(Object).IsAssignableFrom(u))
            {
                if (tok.Type == JTokenType.String)
                {
                    return Narrow(Resources.Load((string)tok, LoadTypeFor(u)), u);
                }
                if (tok is JObject asset && !typeof(Component).IsAssignableFrom(u) && u != typeof(GameObject))
                {
                    return BuildAsset(asset, u, ctx);
                }
                Debug.LogWarning("Value " + tok.ToString(Newtonsoft.Json.Formatting.None) + " can't become a " + u.Name + ".");
                return current;
            }
            if (tok is JObject obj && u != typeof(string) && !u.IsPrimitive)
            {
                var inst = current ?? CreateInstance(u);
                ApplyFields(inst, obj, ctx);
                return inst;
            }
            return tok.ToObject(u);
        }

        private static Type LoadTypeFor(Type t) => typeof(Component).IsAssignableFrom(t) || t.IsInterface ? typeof(GameObject) : t;

        private static object ResolveRef(string path, Type t, Ctx ctx)
        {
            var tr = ctx.Root == null ? null : string.IsNullOrEmpty(path) ? ctx.Root.tr : ctx.Root.tr.Find(path);
            if (tr == null)
            {
                Debug.LogWarning("Prefab reference '" + path + "' not found.");
                return null;
            }
            if (t == typeof(GameObject) || t == typeof(Object))
            {
                return tr.go;
            }
            return tr.go.GetComponent(t);
        }

        internal static Object Narrow(Object obj, Type type)
        {
            if (obj == null || type == null || type.IsInstanceOfType(obj))
            {
                return obj;
            }
            if (obj is GameObject g && (typeof(Component).IsAssignableFrom(type) || type.IsInterface))
            {
                return g.GetComponent(type);
            }
            return null;
        }

        internal static string AssetKind(Type type)
        {
            if (type == typeof(TextAsset))
            {
                return "text";
            }
            if (type == typeof(Sprite))
            {
                return "sprite";
            }
            if (typeof(Texture).IsAssignableFrom(type))
            {
                return "texture";
            }
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) || type.IsInterface)
            {
                return "prefab";
            }
            return type == typeof(Object) ? "any" : "asset:" + type.FullName;
        }

        internal static Object LoadAssetFile(List<string> files, Type type, string name)
        {
            string Pick(params string[] exts) => files.FirstOrDefault(f => exts.Contains(Path.GetExtension(f).ToLowerInvariant()));
            var kind = AssetKind(type);
            var image = Pick(".png", ".jpg", ".jpeg", ".tga", ".bmp", ".gif");
            var json = Pick(".json", ".prefab", ".asset");
            if (kind == "text")
            {
                var f = Pick(".txt", ".json", ".bytes", ".csv", ".xml", ".html", ".htm", ".yaml", ".md") ?? files[0];
                return new TextAsset(File.ReadAllBytes(f)) { name = name };
            }
            if (kind == "texture" || kind == "sprite" || (kind == "any" && image != null))
            {
                var tex = new Texture2D(2, 2) { name = name };
                if (image != null)
                {
                    LoadImageInto(tex, File.ReadAllBytes(image));
                }
                else if (json != null && JObject.Parse(File.ReadAllText(json)) is JObject tj)
                {
                    var size = tj["texture"] as JObject ?? tj;
                    tex.SetRawRgba((int?)size["width"] ?? 2, (int?)size["height"] ?? 2, null);
                }
                return kind == "sprite" ? Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f)) : tex;
            }
            if (json == null)
            {
                return kind == "any" ? new TextAsset(File.ReadAllBytes(files[0])) { name = name } : null;
            }
            var j = JObject.Parse(File.ReadAllText(json));
            if (kind == "prefab" || (kind == "any" && (j["components"] != null || j["children"] != null)))
            {
                return BuildPrefab(j, name);
            }
            if (kind == "any")
            {
                return j["type"] != null && j["fields"] != null ? BuildAsset(j, null, null) : new TextAsset(File.ReadAllBytes(json)) { name = name };
            }
            var asset = BuildAsset(j, type, null);
            if (asset != null && j["name"] == null)
            {
                asset.name = name;
            }
            return asset;
        }
    }
}
