// Stand-in for the Unity engine (UnityEngine.CoreModule): UnityEngine.Object, ScriptableObject, Instantiate/Destroy. See README.md.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        /// <summary>
        /// Only DontSave is declared in this stub; Unity's HideFlags also has None,
        /// HideInHierarchy, HideInInspector and further members.
        /// </summary>
        DontSave = 52
    }

    public class Object
    {
        static int s_NextInstanceID;
        int m_InstanceID = ++s_NextInstanceID;
        string m_Name;
        internal bool m_Destroyed;

        public string name
        {
            get
            {
                Component c = this as Component;
                if (c != null && c.gameObject != null) return c.gameObject.name;
                return m_Name;
            }
            set
            {
                Component c = this as Component;
                if (c != null && c.gameObject != null) c.gameObject.name = value;
                else m_Name = value;
            }
        }

        public HideFlags hideFlags { get; set; }

        public override string ToString() { return (name ?? "") + " (" + GetType().FullName + ")"; }
        public override int GetHashCode() { return m_InstanceID; }
        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (other != null && (object)o == null) return false;
            return this == o;
        }

        // A destroyed object compares equal to null, as in Unity.
        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_Destroyed; }
        public static bool operator ==(Object x, Object y)
        {
            bool xn = IsNull(x), yn = IsNull(y);
            if (xn || yn) return xn && yn;
            return ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) { return !(x == y); }
        public static implicit operator bool(Object exists) { return !IsNull(exists); }

        // ---- Instantiate ----
        public static T Instantiate<T>(T original) where T : Object { return (T)CloneObject(original, null, false, null, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)CloneObject(original, parent, false, null, null); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)CloneObject(original, parent, worldPositionStays, null, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)CloneObject(original, null, true, position, rotation); }

        static Object CloneObject(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject;
            Component srcComp = original as Component;
            if (srcGo == null && srcComp != null) srcGo = srcComp.gameObject;
            if (srcGo == null)
            {
                // An asset (ScriptableObject, texture, ...): a copy of its data.
                Object copy = original.CloneObjectBase();
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var objMap = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject clone = CloneTree(srcGo, objMap, pairs);
            clone.name = srcGo.name + "(Clone)";
            foreach (var p in pairs) CopySerializedFields(p.Key, p.Value, objMap);

            Transform t = clone.transform;
            if (parent != null) t.SetParentNoNotify(parent, false);
            if (position.HasValue) t.position = position.Value;
            if (rotation.HasValue) t.rotation = rotation.Value;
            if (parent != null && worldPositionStays && !position.HasValue)
            {
                t.position = srcGo.transform.position;
                t.rotation = srcGo.transform.rotation;
            }
            clone.ActivateTree();
            return srcComp != null ? (Object)objMap[srcComp] : clone;
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject go = new GameObject(src.name, true);
            go.tag = src.tag;
            go.layer = src.layer;
            go.isStatic = src.isStatic;
            go.m_ActiveSelf = src.m_ActiveSelf;
            map[src] = go;
            foreach (Component c in src.m_Components)
            {
                if (c is Transform)
                {
                    Transform nt = (Transform)c.CloneComponentFor(go);
                    go.transform = nt;
                    go.m_Components.Add(nt);
                    map[c] = nt;
                    continue;
                }
                Component copy = c.CloneComponentFor(go);
                go.m_Components.Add(copy);
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
                MonoBehaviour mb = copy as MonoBehaviour;
                if (mb != null) PlayerLoopRunner.Register(mb);
            }
            foreach (Transform child in src.transform.m_Children)
            {
                GameObject cc = CloneTree(child.gameObject, map, pairs);
                cc.transform.SetParentNoNotify(go.transform, false);
            }
            return go;
        }

        // Unity copies the serialized fields (public or [SerializeField]) into a fresh object, remapping references
        // to objects of the cloned hierarchy. Stand-in types (this assembly) are copied field by field.
        static void CopySerializedFields(Component src, Component dst, Dictionary<object, object> map)
        {
            bool all = src.GetType().Assembly == typeof(Object).Assembly;
            for (Type t = src.GetType(); t != null && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.DeclaringType == typeof(MonoBehaviour)) continue;
                    // The enabled flag of a Behaviour is serialized data too.
                    if (!all && !IsSerializedField(f) && f.DeclaringType != typeof(Behaviour)) continue;
                    // Nor is a field of a plain class not marked [Serializable]: the copy keeps its own value.
                    Type ft = f.FieldType;
                    if (!all && !ft.IsValueType && ft != typeof(string) && !typeof(Object).IsAssignableFrom(ft) && !typeof(IList).IsAssignableFrom(ft)
                        && (ft.Attributes & TypeAttributes.Serializable) == 0) continue;
                    object v = f.GetValue(src);
                    f.SetValue(dst, CopyValue(v, map, all, 0));
                }
            }
        }

        internal static bool IsSerializedField(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || (f.Attributes & FieldAttributes.NotSerialized) != 0) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
        }

        static object CopyValue(object v, Dictionary<object, object> map, bool all, int depth)
        {
            if (v == null) return null;
            object mapped;
            if (map.TryGetValue(v, out mapped)) return mapped;
            if (v is Object || v is string || v is Delegate) return v;
            Type t = v.GetType();
            if (t.IsValueType) return v;
            if (depth > 8) return v;
            if (t.IsArray)
            {
                Array a = (Array)v;
                if (a.Rank != 1) return v;
                Array na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, all, depth + 1), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList src = (IList)v;
                IList nl = (IList)Activator.CreateInstance(t);
                foreach (object o in src) nl.Add(CopyValue(o, map, all, depth + 1));
                return nl;
            }
            if ((t.Attributes & TypeAttributes.Serializable) == 0 && !(all && t.Assembly == typeof(Object).Assembly)) return v;
            object copy = CloneMemberwise(v);
            for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
            {
                foreach (FieldInfo f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsStatic || f.IsLiteral) continue;
                    f.SetValue(copy, f.IsNotSerialized && !f.FieldType.IsValueType ? null : CopyValue(f.GetValue(v), map, all, depth + 1));
                }
            }
            return copy;
        }

        static readonly MethodInfo s_MemberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        internal static object CloneMemberwise(object o) { return s_MemberwiseClone.Invoke(o, null); }

        internal Object CloneObjectBase()
        {
            Object copy = (Object)MemberwiseClone();
            copy.m_InstanceID = ++s_NextInstanceID;
            copy.m_Destroyed = false;
            return copy;
        }

        // ---- Destroy ----
        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            PlayerLoopRunner.ScheduleDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj) { DestroyNow(obj); }

        internal static void DestroyNow(Object obj)
        {
            if (IsNull(obj)) return;
            GameObject go = obj as GameObject;
            if (go != null) { go.DestroyTree(); return; }
            Component c = obj as Component;
            if (c != null)
            {
                if (c is Transform && c.gameObject != null) { c.gameObject.DestroyTree(); return; }
                if (c.gameObject != null) c.gameObject.RemoveComponent(c);
                c.OnComponentDestroyed();
                c.m_Destroyed = true;
                return;
            }
            obj.m_Destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (go == null && target is Component) go = ((Component)target).gameObject;
            // A component or child object marks its root here; Unity only accepts root objects or
            // components on them, and logs a warning otherwise.
            if (go != null) go.transform.root.gameObject.m_DontDestroyOnLoad = true;
        }

        // ---- Find ----
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object FindObjectOfType(Type type)
        {
            foreach (Object o in FindAll(type)) return o;
            return null;
        }
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var list = new List<T>();
            foreach (Object o in FindAll(typeof(T))) list.Add((T)o);
            return list.ToArray();
        }

        static IEnumerable<Object> FindAll(Type type)
        {
            foreach (GameObject go in GameObject.AllLive())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (Component c in go.m_Components.ToArray())
                    if (type.IsInstanceOfType(c) && !c.m_Destroyed) yield return c;
            }
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        /// <summary>
        /// The instance is only constructed here, with no Awake or OnEnable call on it, unlike
        /// Unity, which calls both when creating a ScriptableObject.
        /// </summary>
        public static ScriptableObject CreateInstance(Type type) { return (ScriptableObject)Activator.CreateInstance(type, true); }
    }
}
