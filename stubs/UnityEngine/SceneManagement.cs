// Stand-in for Unity's UnityEngine.SceneManagement. Scenes are engine data and are not written: LoadScene records
// the scene asked for (SceneManager.loadRequests, stand-in only) and at the start of the next frame (the next
// PlayerLoopRunner.Step()) destroys the objects of the scene left (single mode; not DontDestroyOnLoad ones),
// makes the scene active and raises sceneLoaded, where a host can create that scene's root objects. See README.md.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0 }

    public struct Scene : IEquatable<Scene>
    {
        readonly string m_Name;

        internal Scene(string name) { m_Name = name; }

        public string name { get { return m_Name ?? ""; } }

        public bool Equals(Scene other) { return name == other.name; }
        public override bool Equals(object obj) { return obj is Scene && Equals((Scene)obj); }
        public override int GetHashCode() { return name.GetHashCode(); }
    }

    public static class SceneManager
    {
        // The first scene (the one the game starts in) is the splash scene.
        internal const string FirstScene = "00000_splash";

        static string s_Active = FirstScene;

        // Every scene name passed to LoadScene/LoadSceneAsync, in order (stand-in only).
        public static readonly List<string> loadRequests = new List<string>();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() { return new Scene(s_Active); }

        public static void LoadScene(string sceneName) { LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            loadRequests.Add(sceneName);
            AsyncOperation op = new AsyncOperation();
            PlayerLoopRunner.AtNextFrame(() => Finish(sceneName, mode, op));
            return op;
        }

        static void Finish(string sceneName, LoadSceneMode mode, AsyncOperation op)
        {
            // allowSceneActivation = false holds the load at 0.9, as in Unity.
            if (!op.allowSceneActivation)
            {
                PlayerLoopRunner.AtNextFrame(() => Finish(sceneName, mode, op));
                return;
            }
            if (mode == LoadSceneMode.Single)
            {
                GameObject.DestroySceneObjects();
                s_Active = sceneName;
            }
            Scene scene = new Scene(sceneName);
            op.Complete();
            UnityAction<Scene, LoadSceneMode> loaded = sceneLoaded;
            if (loaded != null) loaded(scene, mode);
        }

        internal static void ResetRecords()
        {
            loadRequests.Clear();
            s_Active = FirstScene;
        }
    }
}
