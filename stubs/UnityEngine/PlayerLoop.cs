// Stand-in for the Unity engine's player loop and UnityEngine.Time. PlayerLoopRunner is not Unity API: it is what
// the host program and the tests call to play the engine's part (one Step() = one frame). See README.md.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch s_Clock = Stopwatch.StartNew();

        // Frame time: fixed steps of PlayerLoopRunner.frameTime (scaled by timeScale), counted per Step().
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        // Wall-clock seconds since start (the code uses it to measure work inside a frame).
        public static float realtimeSinceStartup { get { return (float)s_Clock.Elapsed.TotalSeconds; } }
    }

    public static class PlayerLoopRunner
    {
        // Seconds of game time that one Step() advances (before Time.timeScale). Default 1/30 s.
        public static float frameTime = 1f / 30f;

        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> s_PendingDestroy = new List<KeyValuePair<Object, float>>();
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        static readonly List<Action> s_FrameActions = new List<Action>();

        class InvokeEntry
        {
            public MonoBehaviour owner;
            public string method;
            public float time;
            public float repeat;
        }

        internal static void Register(MonoBehaviour mb) { if (!s_Behaviours.Contains(mb)) s_Behaviours.Add(mb); }
        internal static void Unregister(MonoBehaviour mb)
        {
            s_Behaviours.Remove(mb);
            s_Invokes.RemoveAll(i => i.owner == (object)mb);
        }
        internal static void AddCoroutine(Coroutine c) { s_Coroutines.Add(c); }
        internal static void ScheduleDestroy(Object obj, float delay) { s_PendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay)); }
        internal static void AddInvoke(MonoBehaviour owner, string method, float delay, float repeat)
        {
            s_Invokes.Add(new InvokeEntry { owner = owner, method = method, time = Time.time + delay, repeat = repeat });
        }
        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            s_Invokes.RemoveAll(i => i.owner == (object)owner && i.method == method);
        }
        // Work that the engine does at the start of the next frame (scene loads).
        internal static void AtNextFrame(Action a) { s_FrameActions.Add(a); }

        // One frame: time advances; pending scene loads; Start (once) then Update of every active and enabled
        // behaviour; Invoke calls that are due; coroutines waiting on null, WaitForSeconds, a CustomYieldInstruction,
        // AsyncOperation or another coroutine; LateUpdate; coroutines waiting for WaitForEndOfFrame; the
        // Destroy calls that are due. Exceptions are logged (Debug.LogException) and the frame goes on.
        public static void Step()
        {
            Time.frameCount++;
            Time.unscaledTime += frameTime;
            Time.deltaTime = frameTime * Time.timeScale;
            Time.time += Time.deltaTime;

            if (s_FrameActions.Count > 0)
            {
                Action[] acts = s_FrameActions.ToArray();
                s_FrameActions.Clear();
                foreach (Action a in acts)
                {
                    try { a(); } catch (Exception e) { Debug.LogException(e); }
                }
            }

            MonoBehaviour[] all = s_Behaviours.ToArray();
            foreach (MonoBehaviour mb in all)
                if (!mb.m_Started && Runs(mb)) mb.CallStart();
            foreach (MonoBehaviour mb in all)
                if (mb.m_Started && Runs(mb)) mb.CallUpdate("Update");

            RunInvokes();
            RunCoroutines(false);

            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                if (mb.m_Started && Runs(mb)) mb.CallUpdate("LateUpdate");

            RunCoroutines(true);
            RunDestroys();
        }

        // Steps frames until done() answers true (true) or maxSeconds of unscaled game time have passed (false).
        public static bool RunUntil(Func<bool> done, float maxSeconds)
        {
            float end = Time.unscaledTime + maxSeconds;
            while (!done())
            {
                if (Time.unscaledTime >= end) return false;
                Step();
            }
            return true;
        }

        // Forgets every object, behaviour, coroutine and pending call, and sets the time, the frame count and the
        // scene records back to the start (for tests).
        public static void Reset()
        {
            foreach (Coroutine c in s_Coroutines) c.Stop();
            s_Coroutines.Clear();
            s_Behaviours.Clear();
            s_PendingDestroy.Clear();
            s_Invokes.Clear();
            s_FrameActions.Clear();
            GameObject.ClearAll();
            Time.time = 0f;
            Time.deltaTime = 0f;
            Time.unscaledTime = 0f;
            Time.timeScale = 1f;
            Time.frameCount = 0;
            SceneManager.ResetRecords();
        }

        static bool Runs(MonoBehaviour mb)
        {
            return !mb.m_Destroyed && mb.m_Awoken && mb.enabled && mb.gameObject != null && mb.gameObject.activeInHierarchy;
        }

        static void RunInvokes()
        {
            foreach (InvokeEntry e in s_Invokes.ToArray())
            {
                if (e.time > Time.time || !s_Invokes.Contains(e)) continue;
                if (e.owner.m_Destroyed) { s_Invokes.Remove(e); continue; }
                if (e.repeat > 0f) e.time += e.repeat; else s_Invokes.Remove(e);
                if (!e.owner.CallMessage(e.method, null))
                    Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.method + " couldn't be called.");
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in s_Coroutines.ToArray())
            {
                if (c.m_Done) continue;
                if (c.m_Owner == null || c.m_Owner.m_Destroyed) { c.Stop(); continue; }
                if (c.Ready(endOfFrame)) c.Run();
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        static void RunDestroys()
        {
            if (s_PendingDestroy.Count == 0) return;
            foreach (var p in s_PendingDestroy.ToArray())
            {
                if (p.Value > Time.time) continue;
                s_PendingDestroy.Remove(p);
                Object.DestroyNow(p.Key);
            }
        }
    }
}
