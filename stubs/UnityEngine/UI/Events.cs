// Stand-in for Unity's UnityEngine.Events (UnityAction, UnityEvent); the engine is not available here.
// Listeners are runtime-only: the list is not serialized, so a clone never shares its prefab's listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase<TAction> where TAction : Delegate
    {
        [NonSerialized] private List<TAction> _calls;

        private List<TAction> Calls => _calls ??= new List<TAction>();

        public void AddListener(TAction call) => Calls.Add(call);
        public void RemoveListener(TAction call) => Calls.Remove(call);
        public void RemoveAllListeners() => Calls.Clear();

        // A copy, so listeners may add or remove listeners while the event runs, as in Unity.
        protected TAction[] Listeners() => Calls.ToArray();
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
