// Stand-in for small Unity and Unity-bundled modules: UnityEngine.Analytics, AOT,
// UnityEngine.Serialization and Boo.Lang; the engine is not available here.
using System;
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok,
    }

    // Events go nowhere here: there is no analytics service.
    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData) => AnalyticsResult.Ok;
    }
}

namespace AOT
{
    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute
    {
    }
}

namespace Boo.Lang
{
    [Serializable]
    public class List<T> : System.Collections.Generic.List<T>
    {
    }
}
