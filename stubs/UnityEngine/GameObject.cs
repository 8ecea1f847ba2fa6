// Stand-in for the Unity engine (UnityEngine.CoreModule): GameObject, Component, Behaviour. See README.md.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject == null ? null : m_GameObject.transform; } }

        public T GetComponent<T>() { return m_GameObject == null ? default(T) : m_GameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return m_GameObject == null ? new T[0] : m_GameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return m_GameObject == null ? default(T) : m_GameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_GameObject == null ? new T[0] : m_GameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return m_GameObject == null ? default(T) : m_GameObject.GetComponentInParent<T>(); }
        public bool CompareTag(string tag) { return m_GameObject != null && m_GameObject.CompareTag(tag); }

        // A copy of this component for a cloned GameObject. Stand-in types are copied whole; the project's own
        // types are built anew (constructor and field initialisers run, as in Unity) and get their serialized fields.
        internal virtual Component CloneComponentFor(GameObject go)
        {
            Component copy = null;
            if (GetType().Assembly != typeof(Component).Assembly)
            {
                try { copy = (Component)Activator.CreateInstance(GetType(), true); } catch (Exception) { copy = null; }
            }
            if (copy == null) copy = (Component)CloneObjectBase();
            copy.m_GameObject = go;
            copy.ResetCloneState();
            return copy;
        }
        internal virtual void ResetCloneState() { }
        internal virtual void OnComponentDestroyed() { }
    }

    public class Behaviour : Component
    {
        bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                OnEnabledChanged();
            }
        }

        public bool isActiveAndEnabled { get { return m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy; } }

        internal virtual void OnEnabledChanged() { }
    }

    public sealed class GameObject : Object
    {
        static readonly List<GameObject> s_All = new List<GameObject>();

        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal bool m_DontDestroyOnLoad;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false)
        {
            // Every object gets a RectTransform here, so UI code finds one on any object.
            RectTransform t = new RectTransform();
            t.m_GameObject = this;
            transform = t;
            m_Components.Add(t);
        }
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components) AddComponent(t);
        }
        internal GameObject(string name, bool noTransform)
        {
            this.name = name;
            s_All.Add(this);
        }

        public Transform transform { get; internal set; }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// This setter accepts any string; Unity throws a UnityException when a tag that is not
        /// defined in the project is assigned.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool isStatic { get; set; }
        public bool activeSelf { get { return m_ActiveSelf; } }
        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed || !m_ActiveSelf) return false;
                Transform p = transform == null ? null : transform.parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        internal static GameObject[] AllLive() { return s_All.ToArray(); }
        internal static void ClearAll()
        {
            foreach (GameObject go in s_All)
            {
                go.m_Destroyed = true;
                foreach (Component c in go.m_Components) c.m_Destroyed = true;
            }
            s_All.Clear();
        }

        public void SetActive(bool value)
        {
            if (m_Destroyed || m_ActiveSelf == value) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            bool now = activeInHierarchy;
            if (was == now) return;
            if (now) ActivateTree(); else DeactivateTree();
        }

        // Awake and OnEnable for the behaviours of this now active object and its active children.
        internal void ActivateTree()
        {
            if (!activeInHierarchy) return;
            foreach (Component c in m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.m_Destroyed || c.m_GameObject != this) continue;
                if (!activeInHierarchy) return;
                mb.CallAwake();
                if (mb.enabled && activeInHierarchy) mb.CallOnEnable();
            }
            foreach (Transform child in transform.m_Children.ToArray())
                if (child.gameObject.m_ActiveSelf) child.gameObject.ActivateTree();
        }

        // OnDisable for the behaviours of this now inactive object and its children; their coroutines end.
        internal void DeactivateTree()
        {
            foreach (Component c in m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null) continue;
                mb.CallOnDisable();
                mb.StopAllCoroutines();
            }
            foreach (Transform child in transform.m_Children.ToArray())
                if (child.gameObject.m_ActiveSelf) child.gameObject.DeactivateTree();
        }

        internal void DestroyTree()
        {
            if (m_Destroyed) return;
            if (activeInHierarchy) DeactivateTree();
            DestroyTreeInner();
            if ((object)transform != null && transform.m_Parent != null)
            {
                transform.m_Parent.m_Children.Remove(transform);
                transform.m_Parent = null;
            }
        }

        void DestroyTreeInner()
        {
            foreach (Component c in m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null) { mb.StopAllCoroutines(); mb.CallOnDestroy(); }
                c.OnComponentDestroyed();
            }
            foreach (Transform child in transform.m_Children.ToArray()) child.gameObject.DestroyTreeInner();
            foreach (Component c in m_Components) c.m_Destroyed = true;
            m_Destroyed = true;
            s_All.Remove(this);
        }

        internal void RemoveComponent(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                mb.CallOnDisable();
                mb.StopAllCoroutines();
                mb.CallOnDestroy();
            }
            m_Components.Remove(c);
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType)) return transform;
            foreach (object a in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                RequireComponent r = (RequireComponent)a;
                foreach (Type need in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (need != null && GetComponent(need) == null) AddComponent(need);
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                PlayerLoopRunner.Register(mb);
                if (activeInHierarchy)
                {
                    mb.CallAwake();
                    if (mb.enabled && activeInHierarchy) mb.CallOnEnable();
                }
            }
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components) if (c is T && !c.m_Destroyed) return (T)(object)c;
            return default(T);
        }
        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components) if (type.IsInstanceOfType(c) && !c.m_Destroyed) return c;
            return null;
        }
        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in m_Components) if (c is T && !c.m_Destroyed) list.Add((T)(object)c);
            return list.ToArray();
        }

        // The object it is called on is always searched; its inactive children only with includeInactive.
        void CollectInChildren(Type type, bool includeInactive, List<Component> into, bool firstOnly)
        {
            foreach (Component c in m_Components)
            {
                if (type.IsInstanceOfType(c) && !c.m_Destroyed) { into.Add(c); if (firstOnly) return; }
            }
            foreach (Transform child in transform.m_Children.ToArray())
            {
                if (!includeInactive && !child.gameObject.activeInHierarchy) continue;
                child.gameObject.CollectInChildren(type, includeInactive, into, firstOnly);
                if (firstOnly && into.Count > 0) return;
            }
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            Component c = GetComponentInChildren(typeof(T), includeInactive);
            return c == null ? default(T) : (T)(object)c;
        }
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            var list = new List<Component>();
            CollectInChildren(type, includeInactive, list, true);
            return list.Count > 0 ? list[0] : null;
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<Component>();
            CollectInChildren(typeof(T), includeInactive, list, false);
            return list.ConvertAll(c => (T)(object)c).ToArray();
        }
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (!t.gameObject.activeInHierarchy) continue;
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        /// <summary>
        /// This is a plain string comparison, so a tag that is not defined in the project just
        /// gives false here; Unity reports an error for it.
        /// </summary>
        public bool CompareTag(string tag) { return this.tag == tag; }

        // ---- messages ----
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && !mb.m_Destroyed && mb.CallMessage(methodName, value)) received = true;
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        // ---- find ----
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            bool rooted = name.StartsWith("/");
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject go in s_All.ToArray())
            {
                if (!go.activeInHierarchy || go.name != parts[parts.Length - 1]) continue;
                // The path, read backwards, must match the parents.
                Transform t = go.transform.parent;
                bool ok = true;
                for (int i = parts.Length - 2; i >= 0; i--, t = t.parent)
                {
                    if (t == null || t.gameObject.name != parts[i]) { ok = false; break; }
                }
                if (ok && rooted && t != null) ok = false;
                if (ok) return go;
            }
            return null;
        }
        /// <summary>
        /// A tag that is not defined just gives an empty array here; Unity throws a UnityException
        /// for it.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var list = new List<GameObject>();
            foreach (GameObject go in s_All) if (go.activeInHierarchy && go.tag == tag) list.Add(go);
            return list.ToArray();
        }

        // Objects of the scene being left are destroyed by a (single) scene load, except DontDestroyOnLoad ones.
        internal static void DestroySceneObjects()
        {
            foreach (GameObject go in s_All.ToArray())
                if (!go.m_Destroyed && go.transform.parent == null && !go.m_DontDestroyOnLoad) go.DestroyTree();
        }
    }
}
