// Stand-in for Unity's UnityEngine.Events (UnityEvent, UnityAction). See README.md.
// Listeners added from code are kept in order and called by Invoke; there are no persistent (inspector) listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    [Serializable]
    public abstract class UnityEventBase
    {
        // Listeners added from code are not serialized: a copy of the object made by Instantiate has none.
        [NonSerialized] List<Delegate> calls;

        protected void AddCall(Delegate call)
        {
            if (call == null) return;
            if (calls == null) calls = new List<Delegate>();
            calls.Add(call);
        }

        protected void RemoveCall(Delegate call)
        {
            // Unity removes every registration of the same target and method.
            if (calls != null) calls.RemoveAll(c => c.Equals(call));
        }

        public void RemoveAllListeners()
        {
            calls = null;
        }

        // A copy, so that a listener may add or remove listeners while the event is raised.
        protected Delegate[] Calls()
        {
            return calls == null ? new Delegate[0] : calls.ToArray();
        }

        // As in Unity, an exception in one listener is logged and the remaining listeners are still called.
        protected static void Run(Action call)
        {
            try
            {
                call();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddCall(call); }
        public void RemoveListener(UnityAction call) { RemoveCall(call); }

        public void Invoke()
        {
            foreach (UnityAction c in Calls()) Run(() => c());
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> c in Calls()) Run(() => c(arg0));
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { AddCall(call); }

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (UnityAction<T0, T1> c in Calls()) Run(() => c(arg0, arg1));
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3)
        {
            foreach (UnityAction<T0, T1, T2, T3> c in Calls()) Run(() => c(arg0, arg1, arg2, arg3));
        }
    }
}
