// Stand-in for Unity's UnityEngine.Events (UnityAction, UnityEvent); the engine is not available here.
// Runtime listeners are not serialized, so a clone never shares its prefab's listeners. Persistent calls (a
// target object and a method name, as the inspector sets them; from prefab data) are, and run first.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string method;
    }

    [Serializable]
    public abstract class UnityEventBase<TAction> where TAction : Delegate
    {
        [NonSerialized] private List<TAction> _calls;
        [SerializeField] private List<PersistentCall> _persistentCalls = new List<PersistentCall>();

        private List<TAction> Calls => _calls ??= new List<TAction>();

        public void AddListener(TAction call) => Calls.Add(call);
        public void RemoveListener(TAction call) => Calls.Remove(call);
        public void RemoveAllListeners() => Calls.Clear();

        // A copy, so listeners may add or remove listeners while the event runs, as in Unity.
        protected TAction[] Listeners() => _persistentCalls.Where(p => p.target != null).Select(Bind).Where(d => d != null).Concat(Calls).ToArray();

        // A target GameObject stands for the first of its components that has the method.
        private static TAction Bind(PersistentCall p) => (p.target is GameObject g ? g.GetComponents<Component>() : new[] { p.target })
            .Select(t => (TAction)Delegate.CreateDelegate(typeof(TAction), t, p.method, false, false)).FirstOrDefault(d => d != null);
    }

    [Serializable]
    public class UnityEvent : UnityEventBase<UnityAction>
    {
        public void Invoke()
        {
            foreach (var call in Listeners())
            {
                call();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase<UnityAction<T0>>
    {
        public void Invoke(T0 arg0)
        {
            foreach (var call in Listeners())
            {
                call(arg0);
            }
        }
    }
}
