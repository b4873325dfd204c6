// Stand-in for Zenject (the DI library); a small working container with the members this project calls.
using System;

namespace Zenject
{
    public interface IFactory<TParam1, TValue>
    {
        TValue Create(TParam1 p1);
    }

    public interface IFactory<TParam1, TParam2, TValue>
    {
        TValue Create(TParam1 p1, TParam2 p2);
    }

    public interface IFactory<TParam1, TParam2, TParam3, TValue>
    {
        TValue Create(TParam1 p1, TParam2 p2, TParam3 p3);
    }

    public interface IFactory<TParam1, TParam2, TParam3, TParam4, TValue>
    {
        TValue Create(TParam1 p1, TParam2 p2, TParam3 p3, TParam4 p4);
    }

    // The container sets Provider when it creates a factory bound with BindFactory.
    public abstract class PlaceholderFactoryBase
    {
        internal Func<object[], object> Provider;

        internal object CreateFromProvider(params object[] args)
        {
            if (Provider == null)
            {
                throw new ZenjectException($"Factory {GetType()} was not created by a BindFactory binding");
            }
            return Provider(args);
        }
    }

    public class PlaceholderFactory<TParam1, TValue> : PlaceholderFactoryBase, IFactory<TParam1, TValue>
    {
        public virtual TValue Create(TParam1 p1)
        {
            return (TValue)CreateFromProvider(p1);
        }
    }

    public class PlaceholderFactory<TParam1, TParam2, TValue> : PlaceholderFactoryBase, IFactory<TParam1, TParam2, TValue>
    {
        public virtual TValue Create(TParam1 p1, TParam2 p2)
        {
            return (TValue)CreateFromProvider(p1, p2);
        }
    }

    public class PlaceholderFactory<TParam1, TParam2, TParam3, TValue> : PlaceholderFactoryBase,
        IFactory<TParam1, TParam2, TParam3, TValue>
    {
        public virtual TValue Create(TParam1 p1, TParam2 p2, TParam3 p3)
        {
            return (TValue)CreateFromProvider(p1, p2, p3);
        }
    }

    public class PlaceholderFactory<TParam1, TParam2, TParam3, TParam4, TValue> : PlaceholderFactoryBase,
        IFactory<TParam1, TParam2, TParam3, TParam4, TValue>
    {
        public virtual TValue Create(TParam1 p1, TParam2 p2, TParam3 p3, TParam4 p4)
        {
            return (TValue)CreateFromProvider(p1, p2, p3, p4);
        }
    }

    // Old names of PlaceholderFactory.
    public class Factory<TParam1, TValue> : PlaceholderFactory<TParam1, TValue>
    {
    }

    public class Factory<TParam1, TParam2, TValue> : PlaceholderFactory<TParam1, TParam2, TValue>
    {
    }

    public class Factory<TParam1, TParam2, TParam3, TValue> : PlaceholderFactory<TParam1, TParam2, TParam3, TValue>
    {
    }

    public class Factory<TParam1, TParam2, TParam3, TParam4, TValue> : PlaceholderFactory<TParam1, TParam2, TParam3, TParam4, TValue>
    {
    }
}
