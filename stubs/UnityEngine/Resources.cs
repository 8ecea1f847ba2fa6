// Stand-in for Unity's UnityEngine.Resources and JsonUtility. Resources.Load reads files of the folder named by
// GAME_RESOURCES_PATH (default: the first src/Resources found above the program or the working folder):
// <path>.txt/.json/.bytes/... give a TextAsset (a ScriptableObject type is filled from the JSON), .png/.jpg a
// Texture2D or Sprite, .wav/.mp3/.ogg an AudioClip. Prefabs are engine data: null, as for anything not there,
// unless the host has handed one over with Resources.Add (stand-in only, not Unity API).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Added = new Dictionary<string, Object>();

        // Stand-in only (not Unity API): the host hands over an asset under its Resources path, e.g. a prefab it built
        // as the project's assets hold it. A GameObject given here becomes a prefab: it leaves the scenes (kept across
        // scene loads, its behaviours no longer run); Instantiate makes the live copies. The host may also put such a
        // prefab into a serialized field of a scene object.
        public static void Add(string path, Object asset)
        {
            s_Added[path] = asset;
            GameObject go = asset as GameObject;
            if (go == null) return;
            go.m_DontDestroyOnLoad = true;
            foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>(true)) PlayerLoopRunner.Unregister(mb);
        }

        static readonly string[] s_Extensions = { ".txt", ".json", ".bytes", ".csv", ".xml", ".html", ".htm", ".yaml", ".png", ".jpg", ".jpeg", ".wav", ".mp3", ".ogg" };

        internal static string Root
        {
            get
            {
                string p = Environment.GetEnvironmentVariable("GAME_RESOURCES_PATH");
                if (!string.IsNullOrEmpty(p)) return p;
                foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
                {
                    for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
                    {
                        string c = Path.Combine(d.FullName, "src", "Resources");
                        if (Directory.Exists(c)) return c;
                    }
                }
                return null;
            }
        }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path, Type systemTypeInstance)
        {
            Object added;
            if (path != null && s_Added.TryGetValue(path, out added) && added != null)
            {
                if (systemTypeInstance.IsInstanceOfType(added)) return added;
                GameObject go = added as GameObject;
                if (go != null && typeof(Component).IsAssignableFrom(systemTypeInstance)) return go.GetComponent(systemTypeInstance);
            }
            string root = Root;
            if (root == null || string.IsNullOrEmpty(path)) return null;
            foreach (string ext in s_Extensions)
            {
                string f = Path.Combine(root, path + ext);
                if (!File.Exists(f)) continue;
                Object a = AssetBundle.MakeAsset(Path.GetFileName(f), File.ReadAllBytes(f), systemTypeInstance);
                if (a != null) return a;
            }
            return null;
        }

        public static void UnloadAsset(Object assetToUnload) { }

        public static AsyncOperation UnloadUnusedAssets()
        {
            AsyncOperation op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }

    // Fills the serialized fields (public, or [SerializeField]) of an object from JSON, as Unity's JsonUtility.
    public static class JsonUtility
    {
        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            object o = typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type) : Activator.CreateInstance(type, true);
            FromJsonOverwrite(json, o);
            return o;
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            using (JsonDocument doc = JsonDocument.Parse(json))
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
                Fill(doc.RootElement, objectToOverwrite);
            }
        }

        static void Fill(JsonElement e, object target)
        {
            for (Type t = target.GetType(); t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!Object.IsSerializedField(f)) continue;
                    JsonElement v;
                    if (!e.TryGetProperty(f.Name, out v)) continue;
                    f.SetValue(target, Convert(v, f.FieldType, f.GetValue(target)));
                }
            }
        }

        static object Convert(JsonElement v, Type type, object current)
        {
            if (type == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.ValueKind == JsonValueKind.Null ? null : v.GetRawText();
            if (type == typeof(bool)) return v.ValueKind == JsonValueKind.True;
            if (type.IsEnum) return Enum.ToObject(type, v.ValueKind == JsonValueKind.Number ? v.GetInt64() : 0L);
            if (type.IsPrimitive || type == typeof(decimal))
                return v.ValueKind == JsonValueKind.Number ? System.Convert.ChangeType(v.GetDouble(), type) : Activator.CreateInstance(type);
            if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                Type et = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(et));
                if (v.ValueKind == JsonValueKind.Array)
                    foreach (JsonElement item in v.EnumerateArray()) list.Add(Convert(item, et, null));
                if (!type.IsArray) return list;
                Array a = Array.CreateInstance(et, list.Count);
                list.CopyTo(a, 0);
                return a;
            }
            if (typeof(Object).IsAssignableFrom(type)) return current;
            if (v.ValueKind != JsonValueKind.Object) return current;
            object o = current ?? Activator.CreateInstance(type, true);
            Fill(v, o);
            return o;
        }
    }
}
