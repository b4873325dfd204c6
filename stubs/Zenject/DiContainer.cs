// Stand-in for Zenject (the DI library); a small working container with the members this project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenject
{
    public class DiContainer
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<Type, TypeInjectInfo> TypeInfos = new Dictionary<Type, TypeInjectInfo>();

        private readonly List<Binding> _bindings = new List<Binding>();
        private readonly Dictionary<Type, List<Binding>> _byContract = new Dictionary<Type, List<Binding>>();
        private readonly Dictionary<(Type, BindKind, object), object> _singles = new Dictionary<(Type, BindKind, object), object>();
        private readonly HashSet<(Type, BindKind, object)> _constructing = new HashSet<(Type, BindKind, object)>();
        private readonly ConditionalWeakTable<object, object> _injected = new ConditionalWeakTable<object, object>();

        internal IReadOnlyList<Binding> Bindings => _bindings;

        public ConcreteIdBinder Bind<TContract>()
        {
            return new ConcreteIdBinder(AddBinding(typeof(TContract), new[] { typeof(TContract) }));
        }

        public ConcreteIdBinder BindInterfacesAndSelfTo<T>()
        {
            return new ConcreteIdBinder(AddBinding(typeof(T), typeof(T).GetInterfaces().Append(typeof(T))));
        }

        public ConcreteIdBinder BindInstance<TContract>(TContract instance)
        {
            return Bind<TContract>().FromInstance(instance);
        }

        public FactoryBinder BindFactory<TParam1, TContract, TFactory>()
        {
            return AddFactory(typeof(TFactory), typeof(TContract), typeof(TParam1));
        }

        public FactoryBinder BindFactory<TParam1, TParam2, TContract, TFactory>()
        {
            return AddFactory(typeof(TFactory), typeof(TContract), typeof(TParam1), typeof(TParam2));
        }

        public FactoryBinder BindFactory<TParam1, TParam2, TParam3, TContract, TFactory>()
        {
            return AddFactory(typeof(TFactory), typeof(TContract), typeof(TParam1), typeof(TParam2), typeof(TParam3));
        }

        public FactoryBinder BindFactory<TParam1, TParam2, TParam3, TParam4, TContract, TFactory>()
        {
            return AddFactory(typeof(TFactory), typeof(TContract), typeof(TParam1), typeof(TParam2), typeof(TParam3), typeof(TParam4));
        }

        public T Resolve<T>()
        {
            return (T)Resolve(typeof(T), null, false, null, null);
        }

        public void Inject(object obj)
        {
            InjectMembers(obj, null);
        }

        public GameObject InstantiatePrefab(Object prefab)
        {
            return InstantiatePrefab(prefab, null);
        }

        public GameObject InstantiatePrefab(Object prefab, Transform parent)
        {
            return InstantiatePrefabCore(prefab, parent, null);
        }

        public T InstantiatePrefabForComponent<T>(Object prefab)
        {
            return InstantiatePrefabForComponent<T>(prefab, null);
        }

        public T InstantiatePrefabForComponent<T>(Object prefab, Transform parent)
        {
            return (T)(object)FindComponent(InstantiatePrefab(prefab, parent), typeof(T));
        }

        private Binding AddBinding(Type concrete, IEnumerable<Type> contracts)
        {
            var binding = new Binding { Concrete = concrete };
            foreach (var contract in contracts.Distinct())
            {
                binding.Contracts.Add(contract);
                if (!_byContract.TryGetValue(contract, out var list))
                {
                    _byContract[contract] = list = new List<Binding>();
                }
                list.Add(binding);
            }
            _bindings.Add(binding);
            return binding;
        }

        private FactoryBinder AddFactory(Type factory, Type value, params Type[] args)
        {
            var binding = AddBinding(factory, new[] { factory });
            binding.Kind = BindKind.Factory;
            binding.FactoryValue = value;
            binding.FactoryArgs = args;
            return new FactoryBinder(binding);
        }

        private IEnumerable<Binding> Matches(Type type, object id)
        {
            return _byContract.TryGetValue(type, out var list) ? list.Where(b => Equals(b.Id, id)) : Enumerable.Empty<Binding>();
        }

        private object Resolve(Type type, object id, bool optional, ArgList args, Type into)
        {
            if (id == null && args != null && args.TryTake(type, out var arg))
            {
                return arg;
            }
            if (id == null && type == typeof(DiContainer))
            {
                return this;
            }
            // Lists are not resolved here: a List<T> parameter is looked up only as its own
            // contract, while Zenject gathers every binding of T into the list.
            var found = Matches(type, id).ToList();
            if (found.Count == 1)
            {
                return GetInstance(found[0]);
            }
            if (found.Count == 0 && optional)
            {
                return null;
            }
            var what = $"'{type}'" + (id != null ? $" with id '{id}'" : "") + (into != null ? $" while injecting into '{into}'" : "");
            throw new ZenjectException(found.Count == 0 ? $"Unable to resolve {what}" : $"Found multiple matches for {what}");
        }

        internal object GetInstance(Binding b)
        {
            switch (b.Kind)
            {
                case BindKind.Instance:
                    if (b.Arg != null)
                    {
                        InjectMembers(b.Arg, null);
                    }
                    return b.Arg;
                case BindKind.Factory:
                    if (!b.Cached)
                    {
                        Instantiate(b.Concrete, null, o => { b.Instance = o; b.Cached = true; ((PlaceholderFactoryBase)o).Provider = MakeProvider(b, o); });
                    }
                    return b.Instance;
            }
            if (!b.Single)
            {
                return Create(b, null);
            }
            var key = (b.Concrete, b.Kind, b.Arg);
            if (_singles.TryGetValue(key, out var single))
            {
                return single;
            }
            if (!_constructing.Add(key))
            {
                throw new ZenjectException($"Circular dependency through the constructor of '{b.Concrete}'");
            }
            try
            {
                return Create(b, o => { _singles[key] = o; _constructing.Remove(key); });
            }
            finally
            {
                _constructing.Remove(key);
            }
        }

        private object Create(Binding b, Action<object> store)
        {
            switch (b.Kind)
            {
                case BindKind.ComponentInNewPrefab:
                    Component result = null;
                    InstantiatePrefabCore((Object)b.Arg, null, go => { result = FindComponent(go, b.Concrete); store?.Invoke(result); });
                    return result;
                case BindKind.ComponentOn:
                    var component = ((GameObject)b.Arg).GetComponent(b.Concrete);
                    if (component == null)
                    {
                        throw new ZenjectException($"No '{b.Concrete}' on '{((GameObject)b.Arg).name}'");
                    }
                    store?.Invoke(component);
                    InjectMembers(component, null);
                    return component;
                default:
                    return Instantiate(b.Concrete, null, store);
            }
        }

        private Func<object[], object> MakeProvider(Binding b, object factory)
        {
            if (b.CustomFactory == null)
            {
                return values => Instantiate(b.FactoryValue, new ArgList(b.FactoryArgs, values), null);
            }
            object custom = null;
            return values =>
            {
                custom ??= b.CustomFactory.IsInstanceOfType(factory) ? factory : Instantiate(b.CustomFactory, null, null);
                MethodInfo create = null;
                for (var t = custom.GetType(); create == null && t != null; t = t.BaseType)
                {
                    create = t.GetMethod("Create", Members & ~BindingFlags.NonPublic, null, b.FactoryArgs, null);
                }
                if (create == null)
                {
                    var face = new[] { typeof(IFactory<,>), typeof(IFactory<,,>), typeof(IFactory<,,,>), typeof(IFactory<,,,,>) }[b.FactoryArgs.Length - 1];
                    create = face.MakeGenericType(b.FactoryArgs.Append(b.FactoryValue).ToArray()).GetMethod("Create");
                }
                else if (custom == factory && create.DeclaringType.IsGenericType && create.DeclaringType.BaseType == typeof(PlaceholderFactoryBase))
                {
                    throw new ZenjectException($"'{b.CustomFactory}' has no Create of its own");
                }
                return create.Invoke(custom, BindingFlags.DoNotWrapExceptions, null, values, null);
            };
        }

        private object Instantiate(Type type, ArgList args, Action<object> store)
        {
            object obj;
            if (typeof(Component).IsAssignableFrom(type))
            {
                var go = new GameObject(type.Name);
                go.SetActive(false);
                obj = go.AddComponent(type);
                store?.Invoke(obj);
                InjectMembers(obj, args);
                go.SetActive(true);
            }
            else
            {
                var ctor = GetInfo(type).Constructor;
                if (ctor == null)
                {
                    obj = Activator.CreateInstance(type);
                }
                else
                {
                    var values = ctor.GetParameters().Select(p => ResolveParameter(p, args, type)).ToArray();
                    obj = ctor.Invoke(BindingFlags.DoNotWrapExceptions, null, values, null);
                }
                store?.Invoke(obj);
                InjectMembers(obj, args);
            }
            if (args != null && args.Used.Contains(false))
            {
                throw new ZenjectException($"Unused arguments when creating '{type}'");
            }
            return obj;
        }

        private object ResolveParameter(ParameterInfo p, ArgList args, Type into)
        {
            var attr = p.GetCustomAttribute<InjectAttribute>();
            var value = Resolve(p.ParameterType, attr?.Id, (attr?.Optional ?? false) || p.HasDefaultValue, args, into);
            return value == null && p.HasDefaultValue ? p.DefaultValue : value;
        }

        private void InjectMembers(object obj, ArgList args)
        {
            // Here an object is injected at most once per container, even across later Inject
            // calls, while Zenject's Inject injects it again on each call.
            if (_injected.TryGetValue(obj, out _))
            {
                return;
            }
            _injected.Add(obj, null);
            var info = GetInfo(obj.GetType());
            foreach (var (field, attr) in info.Fields)
            {
                field.SetValue(obj, Resolve(field.FieldType, attr.Id, attr.Optional, args, obj.GetType()));
            }
            foreach (var method in info.Methods)
            {
                var values = method.GetParameters().Select(p => ResolveParameter(p, args, obj.GetType())).ToArray();
                method.Invoke(obj, BindingFlags.DoNotWrapExceptions, null, values, null);
            }
        }

        internal GameObject InstantiatePrefabCore(Object prefab, Transform parent, Action<GameObject> beforeInject)
        {
            var source = prefab as GameObject ?? (prefab as Component)?.gameObject;
            if (source == null)
            {
                throw new ZenjectException($"Cannot instantiate prefab '{prefab}'");
            }
            var wasActive = source.activeSelf;
            GameObject clone;
            if (wasActive)
            {
                source.SetActive(false);
            }
            try
            {
                clone = parent != null ? Object.Instantiate(source, parent) : Object.Instantiate(source);
            }
            finally
            {
                if (wasActive)
                {
                    source.SetActive(true);
                }
            }
            beforeInject?.Invoke(clone);
            foreach (var behaviour in InjectablesUnder(clone))
            {
                InjectMembers(behaviour, null);
            }
            if (wasActive)
            {
                clone.SetActive(true);
            }
            return clone;
        }

        // Deepest first, as Zenject does.
        internal static IEnumerable<MonoBehaviour> InjectablesUnder(GameObject root)
        {
            return root.GetComponentsInChildren<MonoBehaviour>(true).OrderByDescending(b => Depth(b.transform));
        }

        private static int Depth(Transform t)
        {
            var depth = 0;
            for (var p = t.parent; p != null; p = p.parent)
            {
                depth++;
            }
            return depth;
        }

        private static Component FindComponent(GameObject go, Type type)
        {
            var found = go.GetComponentsInChildren<Component>(true).FirstOrDefault(type.IsInstanceOfType);
            if (found == null)
            {
                throw new ZenjectException($"No '{type}' in prefab '{go.name}'");
            }
            return found;
        }

        private static TypeInjectInfo GetInfo(Type type)
        {
            lock (TypeInfos)
            {
                if (!TypeInfos.TryGetValue(type, out var info))
                {
                    TypeInfos[type] = info = new TypeInjectInfo(type);
                }
                return info;
            }
        }

        private sealed class TypeInjectInfo
        {
            public readonly ConstructorInfo Constructor;
            public readonly List<(FieldInfo, InjectAttribute)> Fields = new List<(FieldInfo, InjectAttribute)>();
            public readonly List<MethodInfo> Methods = new List<MethodInfo>();

            public TypeInjectInfo(Type type)
            {
                var ctors = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                Constructor = ctors.FirstOrDefault(c => c.IsDefined(typeof(InjectAttribute)))
                    ?? ctors.OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
                var chain = new List<Type>();
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    chain.Insert(0, t);
                }
                foreach (var t in chain)
                {
                    // Only fields and methods marked [Inject] are scanned here, while Zenject also
                    // injects properties marked [Inject].
                    Fields.AddRange(t.GetFields(Members).Select(f => (f, f.GetCustomAttribute<InjectAttribute>())).Where(x => x.Item2 != null));
                    Methods.AddRange(t.GetMethods(Members).Where(m => m.IsDefined(typeof(InjectAttribute))));
                }
            }
        }

        private sealed class ArgList
        {
            private readonly Type[] _types;
            private readonly object[] _values;
            public readonly bool[] Used;

            public ArgList(Type[] types, object[] values)
            {
                _types = types;
                _values = values;
                Used = new bool[values.Length];
            }

            public bool TryTake(Type type, out object value)
            {
                for (var i = 0; i < _values.Length; i++)
                {
                    if (!Used[i] && type.IsAssignableFrom(_types[i]))
                    {
                        Used[i] = true;
                        value = _values[i];
                        return true;
                    }
                }
                value = null;
                return false;
            }
        }
    }
}
