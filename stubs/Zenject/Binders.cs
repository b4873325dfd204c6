// Stand-in for Zenject (the DI library); a small working container with the members this project calls.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenject
{
    internal enum BindKind
    {
        New,
        Instance,
        ComponentInNewPrefab,
        ComponentOn,
        NewComponentOnNewGameObject,
        Factory
    }

    internal sealed class Binding
    {
        public readonly List<Type> Contracts = new List<Type>();
        public object Id;
        public Type Concrete;
        public BindKind Kind;
        public object Arg;
        public bool Single;
        public bool Cached;
        public object Instance;
        public Type[] FactoryArgs;
        public Type FactoryValue;
        public Type CustomFactory;
    }

    public class ConcreteIdBinder
    {
        internal readonly Binding Binding;

        internal ConcreteIdBinder(Binding binding)
        {
            Binding = binding;
        }

        public ConcreteIdBinder WithId(object id)
        {
            Binding.Id = id;
            return this;
        }

        public ConcreteIdBinder To<TConcrete>()
        {
            // Any type is accepted here, while Zenject's To<TConcrete> requires TConcrete to
            // derive from the contract.
            Binding.Concrete = typeof(TConcrete);
            return this;
        }

        /// <summary>
        /// The instance is not checked against the contracts here, while Zenject asserts that it
        /// derives from them.
        /// </summary>
        public ConcreteIdBinder FromInstance(object instance)
        {
            return From(BindKind.Instance, instance);
        }

        public ConcreteIdBinder FromComponentInNewPrefab(Object prefab)
        {
            return From(BindKind.ComponentInNewPrefab, prefab);
        }

        public ConcreteIdBinder FromComponentOn(GameObject gameObject)
        {
            return From(BindKind.ComponentOn, gameObject);
        }

        public ConcreteIdBinder FromNewComponentOnNewGameObject()
        {
            return From(BindKind.NewComponentOnNewGameObject, null);
        }

        public ConcreteIdBinder AsSingle()
        {
            Binding.Single = true;
            return this;
        }

        private ConcreteIdBinder From(BindKind kind, object arg)
        {
            Binding.Kind = kind;
            Binding.Arg = arg;
            return this;
        }
    }

    public class FactoryBinder
    {
        private readonly Binding _binding;

        internal FactoryBinder(Binding binding)
        {
            _binding = binding;
        }

        public FactoryBinder FromFactory<TCustomFactory>()
        {
            _binding.CustomFactory = typeof(TCustomFactory);
            return this;
        }

        // The factory object is always one per binding; each Create makes a new value.
        public FactoryBinder AsSingle()
        {
            return this;
        }
    }
}
