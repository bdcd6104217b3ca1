// Stand-in for Unity's MonoBehaviour, coroutines and their yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// A scripted behaviour: receives the engine's messages by name and runs coroutines.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken;
        [NonSerialized] internal bool started;
        [NonSerialized] internal bool onEnableSent;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return StartCoroutine(routine, null);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            // Only a method with no parameters is looked up, and a name that matches none gives
            // null without any log, whereas Unity logs an error that the coroutine couldn't be
            // started.
            MethodInfo m = Messages.Find(GetType(), methodName, 0);
            return m == null ? null : StartCoroutine((IEnumerator)m.Invoke(this, null), methodName);
        }

        private Coroutine StartCoroutine(IEnumerator routine, string methodName)
        {
            if (!gameObject.activeInHierarchy || gameObject.IsAsset)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine, methodName);
            World.coroutines.Add(co);
            co.Step();
            return co;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            World.StopCoroutines(c => c.owner == this && c.root == routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            World.StopCoroutines(c => c == routine);
        }

        public void StopCoroutine(string methodName)
        {
            World.StopCoroutines(c => c.owner == this && c.methodName == methodName);
        }

        public void StopAllCoroutines()
        {
            World.StopCoroutines(c => c.owner == this);
        }
    }

    public class YieldInstruction { }

    /// <summary>
    /// A running coroutine: a stack of iterators (nested IEnumerators) and what it waits for.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        internal readonly string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        private object _wait;
        private long _resumeFrame;
        private double _resumeTime;

        internal Coroutine(MonoBehaviour owner, IEnumerator root, string methodName)
        {
            this.owner = owner;
            this.root = root;
            this.methodName = methodName;
            stack.Push(root);
        }

        internal bool WaitsForEndOfFrame { get { return _wait is WaitForEndOfFrame; } }

        /// <summary>Whether the coroutine may resume in this frame's coroutine pass.</summary>
        internal bool Ready()
        {
            if (done || Time.frame < _resumeFrame) return false;
            switch (_wait)
            {
                case WaitForSeconds _: return Time.timeValue >= _resumeTime;
                case WaitForSecondsRealtime _: return Time.unscaledTimeValue >= _resumeTime;
                case WaitUntil w: return w.predicate();
                case Coroutine c: return c.done;
                case WaitForEndOfFrame _: return false;
                default: return true;
            }
        }

        /// <summary>Runs the coroutine up to its next yield.</summary>
        internal void Step()
        {
            while (!done)
            {
                IEnumerator top = stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    done = true;
                    break;
                }
                if (done) break;
                if (!moved)
                {
                    stack.Pop();
                    if (stack.Count == 0) done = true;
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                _wait = y;
                _resumeFrame = Time.frame + 1;
                if (y is WaitForSeconds ws) _resumeTime = Time.timeValue + ws.seconds;
                if (y is WaitForSecondsRealtime wr) _resumeTime = Time.unscaledTimeValue + wr.seconds;
                break;
            }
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

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSecondsRealtime(float time)
        {
            seconds = time;
        }
    }

    public sealed class WaitUntil : YieldInstruction
    {
        internal readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>
    /// Finds and calls the engine's messages by name on a behaviour's runtime type, private ones too; the most
    /// derived declaration wins.
    /// </summary>
    internal static class Messages
    {
        private static readonly Dictionary<(Type, string, int), MethodInfo> _cache = new Dictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo Find(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            if (_cache.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argCount && !m.IsGenericMethod);
                if (found != null) break;
            }
            _cache[key] = found;
            return found;
        }

        /// <summary>Calls the message if the behaviour declares it; an exception is logged as the engine does.</summary>
        internal static void Send(MonoBehaviour mb, string name, object arg = null, bool withArg = false)
        {
            MethodInfo m = null;
            if (arg != null || withArg) m = Find(mb.GetType(), name, 1);
            object[] args = m != null ? new[] { arg } : null;
            if (m == null) m = Find(mb.GetType(), name, 0);
            if (m == null) return;
            try
            {
                object result = m.Invoke(mb, args);
                if (result is IEnumerator routine) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }
    }
}
