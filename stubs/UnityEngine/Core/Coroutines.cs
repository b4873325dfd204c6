// Stand-in for Unity's coroutine yield types (Coroutine, WaitForSeconds, AsyncOperation, ...) (engine not available here).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal string methodName;
        internal object waitOn;
        internal int yieldFrame;
        internal float resumeAt;
        internal bool endOfFrame;
        internal bool done;

        internal Coroutine()
        {
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public class AsyncOperation : YieldInstruction
    {
        private bool _done;

        /// <summary>
        /// Nothing here sets _done, so isDone stays false unless a subclass overrides it; in Unity
        /// it turns true once the operation finishes.
        /// </summary>
        public virtual bool isDone => _done;
    }
}
