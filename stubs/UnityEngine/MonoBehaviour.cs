// Stand-in for the Unity engine (UnityEngine.CoreModule): MonoBehaviour, its messages, coroutines and yield
// instructions. The frames are driven by PlayerLoopRunner (PlayerLoop.cs). See README.md.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken;
        internal bool m_Started;
        internal bool m_OnEnableCalled;
        internal List<Coroutine> m_Coroutines = new List<Coroutine>();

        internal override void ResetCloneState()
        {
            m_Awoken = false;
            m_Started = false;
            m_OnEnableCalled = false;
            m_Coroutines = new List<Coroutine>();
        }

        public static void print(object message) { Debug.Log(message); }

        // ---- messages (found by name as Unity does, public or not) ----
        static readonly Dictionary<string, MethodInfo> s_Methods = new Dictionary<string, MethodInfo>();

        internal static MethodInfo FindMethod(Type type, string name, int maxParams)
        {
            string key = type.FullName + ":" + name + ":" + maxParams;
            MethodInfo found;
            lock (s_Methods)
            {
                if (s_Methods.TryGetValue(key, out found)) return found;
            }
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition || m.GetParameters().Length > maxParams) continue;
                    if (found == null || m.GetParameters().Length > found.GetParameters().Length) found = m;
                }
                if (found != null) break;
            }
            lock (s_Methods) { s_Methods[key] = found; }
            return found;
        }

        // Calls a message; an exception is logged and swallowed, as Unity does. Returns what the method returned.
        internal object CallSafe(MethodInfo m, object arg)
        {
            try
            {
                ParameterInfo[] ps = m.GetParameters();
                object[] args = ps.Length == 0 ? null : new object[] { arg };
                return m.Invoke(this, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, this);
            }
            catch (Exception e)
            {
                Debug.LogException(e, this);
            }
            return null;
        }

        internal bool CallMessage(string name, object arg)
        {
            MethodInfo m = FindMethod(GetType(), name, 1);
            if (m == null) return false;
            object r = CallSafe(m, arg);
            IEnumerator e = r as IEnumerator;
            if (e != null && m.ReturnType == typeof(IEnumerator)) StartCoroutine(e);
            return true;
        }

        bool Call(string name)
        {
            MethodInfo m = FindMethod(GetType(), name, 0);
            if (m == null) return false;
            CallSafe(m, null);
            return true;
        }

        internal void CallAwake()
        {
            if (m_Awoken || m_Destroyed) return;
            m_Awoken = true;
            Call("Awake");
        }
        internal void CallOnEnable()
        {
            if (m_OnEnableCalled || m_Destroyed) return;
            m_OnEnableCalled = true;
            Call("OnEnable");
        }
        internal void CallOnDisable()
        {
            if (!m_OnEnableCalled) return;
            m_OnEnableCalled = false;
            Call("OnDisable");
        }
        internal void CallStart()
        {
            if (m_Started) return;
            m_Started = true;
            MethodInfo m = FindMethod(GetType(), "Start", 0);
            if (m == null) return;
            IEnumerator e = CallSafe(m, null) as IEnumerator;
            if (e != null) StartCoroutine(e);
        }
        internal void CallUpdate(string name) { Call(name); }
        internal void CallOnDestroy()
        {
            if (!m_Awoken) { PlayerLoopRunner.Unregister(this); return; }
            m_Awoken = false;
            PlayerLoopRunner.Unregister(this);
            Call("OnDestroy");
        }

        internal override void OnEnabledChanged()
        {
            if (m_GameObject == null || !m_GameObject.activeInHierarchy || !m_Awoken) return;
            if (enabled) CallOnEnable(); else CallOnDisable();
        }

        // ---- coroutines ----
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // Only the IEnumerator form exists here; Unity also offers StartCoroutine by method
            // name.
            if (routine == null) throw new NullReferenceException("routine is null");
            if (m_GameObject == null || m_Destroyed || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine(this, routine, null);
            m_Coroutines.Add(c);
            PlayerLoopRunner.AddCoroutine(c);
            c.Run();
            return c;
        }

        /// <summary>
        /// Only the Coroutine overload exists in this stub; Unity's MonoBehaviour also has
        /// StopCoroutine overloads taking an IEnumerator or a method name.
        /// </summary>
        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.Stop();
            m_Coroutines.Remove(routine);
        }
        public void StopAllCoroutines()
        {
            foreach (Coroutine c in m_Coroutines.ToArray()) c.Stop();
            m_Coroutines.Clear();
        }

        // ---- Invoke ----
        public void Invoke(string methodName, float time) { PlayerLoopRunner.AddInvoke(this, methodName, time, -1f); }
        /// <summary>
        /// Only cancelling by name exists here; Unity also has a parameterless CancelInvoke that
        /// cancels every pending Invoke on the behaviour, as well as InvokeRepeating and
        /// IsInvoking, which this stub lacks.
        /// </summary>
        public void CancelInvoke(string methodName) { PlayerLoopRunner.CancelInvoke(this, methodName); }
    }

    public class YieldInstruction
    {
    }

    // A running coroutine: a stack of iterators (a yielded IEnumerator runs nested) and what it waits for.
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        object m_Wait;
        int m_ResumeFrame;
        float m_ResumeTime;
        internal bool m_Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            m_Owner = owner;
            m_Stack.Push(routine);
        }

        internal void Stop()
        {
            m_Done = true;
            m_Stack.Clear();
            m_Wait = null;
        }

        internal bool Ready(bool endOfFrame)
        {
            if (m_Done) return false;
            object w = m_Wait;
            if (w is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            if (w is WaitForSeconds) return Time.time >= m_ResumeTime;
            if (w is WaitForSecondsRealtime) return Time.realtimeSinceStartup >= m_ResumeTime;
            if (w is CustomYieldInstruction) return !((CustomYieldInstruction)w).keepWaiting;
            if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
            if (w is Coroutine) return ((Coroutine)w).m_Done;
            return Time.frameCount >= m_ResumeFrame;
        }

        // Runs the coroutine until it yields something to wait for, or ends.
        internal void Run()
        {
            while (!m_Done && m_Stack.Count > 0)
            {
                IEnumerator top = m_Stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, m_Owner);
                    Finish();
                    return;
                }
                if (m_Done) return;
                if (!more)
                {
                    m_Stack.Pop();
                    continue;
                }
                object cur = top.Current;
                if (cur is IEnumerator && !(cur is CustomYieldInstruction))
                {
                    m_Stack.Push((IEnumerator)cur);
                    continue;
                }
                m_Wait = cur;
                m_ResumeFrame = Time.frameCount + 1;
                if (cur is WaitForSeconds) m_ResumeTime = Time.time + ((WaitForSeconds)cur).m_Seconds;
                else if (cur is WaitForSecondsRealtime) m_ResumeTime = Time.realtimeSinceStartup + ((WaitForSecondsRealtime)cur).waitTime;
                return;
            }
            Finish();
        }

        void Finish()
        {
            m_Done = true;
            m_Stack.Clear();
            m_Wait = null;
            if (m_Owner != null) m_Owner.m_Coroutines.Remove(this);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_WaitUntil = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntil < 0f) m_WaitUntil = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < m_WaitUntil;
                if (!wait) m_WaitUntil = -1f;
                return wait;
            }
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    // Base of the engine's asynchronous operations; completes when the engine part behind it is done.
    public class AsyncOperation : YieldInstruction
    {
        bool m_IsDone;

        public bool isDone { get { return m_IsDone; } }
        /// <summary>
        /// Only stored: nothing in this class reads it, and isDone turns true only through
        /// Complete, whereas in Unity setting it to false holds a scene load back from finishing.
        /// Unity's progress, priority and completed event are also absent here.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;

        internal void Complete()
        {
            m_IsDone = true;
        }
    }
}
