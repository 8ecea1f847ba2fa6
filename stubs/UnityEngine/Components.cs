// Stand-in for Unity's built-in components and helpers (Animator, AudioSource, Camera, Canvas, CanvasGroup,
// Renderer, SpriteRenderer, ParticleSystem, 2D colliders and physics, AnimationCurve). Plain objects that keep
// what is set on them; nothing is drawn, played or simulated. See README.md.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // ---- animation ----
    public struct AnimatorStateInfo
    {
        internal int m_Hash;
        public int fullPathHash { get { return m_Hash; } }
        public float normalizedTime { get; internal set; }
        public bool IsName(string name) { return Animator.StringToHash(name) == m_Hash && m_Hash != 0; }
    }

    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }
    }

    // With no animation data, a state played by Play() counts as played through (normalizedTime 1) once a
    // frame has passed; parameters and triggers are kept.
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> m_Params = new Dictionary<string, object>();
        readonly Dictionary<int, KeyValuePair<int, float>> m_States = new Dictionary<int, KeyValuePair<int, float>>();

        public float speed { get; set; } = 1f;
        /// <summary>
        /// Lists only the names set through SetTrigger or SetInteger that have not since been
        /// removed by ResetTrigger or Rebind. Unity instead lists the parameters declared in the
        /// controller.
        /// </summary>
        public AnimatorControllerParameter[] parameters
        {
            get
            {
                var list = new List<AnimatorControllerParameter>();
                foreach (var kv in m_Params)
                {
                    AnimatorControllerParameterType t = kv.Value is float ? AnimatorControllerParameterType.Float
                        : kv.Value is int ? AnimatorControllerParameterType.Int
                        : kv.Value is bool ? AnimatorControllerParameterType.Bool : AnimatorControllerParameterType.Trigger;
                    list.Add(new AnimatorControllerParameter { name = kv.Key });
                }
                return list.ToArray();
            }
        }

        /// <summary>
        /// Uses string.GetHashCode, not Unity's hash, so the values differ from Unity's and, where
        /// the runtime randomises string hashes, from one process to the next. The | 1 keeps every
        /// non-empty name off 0, which IsName treats as no state.
        /// </summary>
        public static int StringToHash(string name) { return string.IsNullOrEmpty(name) ? 0 : name.GetHashCode() | 1; }

        public void SetTrigger(string name) { m_Params[name] = "trigger"; }
        public void ResetTrigger(string name) { m_Params.Remove(name); }
        public void SetInteger(string name, int value) { m_Params[name] = value; }

        public void Play(string stateName) { Play(StringToHash(stateName), -1, 0f); }
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            m_States[layer < 0 ? 0 : layer] = new KeyValuePair<int, float>(stateNameHash, Time.time - normalizedTime);
        }
        public void Rebind()
        {
            m_Params.Clear();
            m_States.Clear();
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            KeyValuePair<int, float> s;
            if (!m_States.TryGetValue(layerIndex, out s)) return new AnimatorStateInfo();
            return new AnimatorStateInfo { m_Hash = s.Key, normalizedTime = Time.time > s.Value ? 1f : 0f };
        }
        /// <summary>
        /// Fixed at false here, since no transitions are simulated. Unity reports true while a
        /// layer is blending between states.
        /// </summary>
        public bool IsInTransition(int layerIndex) { return false; }
    }

    public struct Keyframe
    {
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
        public float time { get; set; }
        public float value { get; set; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }
    }

    // Evaluated with cubic Hermite segments between keys, clamped outside them.
    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }
        public AnimationCurve() : this(new Keyframe[0]) { }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float t = timeEnd == timeStart ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, t), new Keyframe(timeEnd, valueEnd, t, 0f));
        }
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
        }

        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            Keyframe last = keys[keys.Length - 1];
            if (time >= last.time) return last.value;
            for (int i = 0; i < keys.Length - 1; i++)
            {
                Keyframe a = keys[i], b = keys[i + 1];
                if (time > b.time) continue;
                float dt = b.time - a.time;
                if (dt <= 0f) return b.value;
                float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
                return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * a.outTangent * dt
                     + (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * b.inTangent * dt;
            }
            return last.value;
        }
    }

    // ---- audio ----
    public class AudioSource : Behaviour
    {
        double m_PlayStart = -1;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;

        // Playing until the clip's length has passed (always, when looping).
        public bool isPlaying
        {
            get
            {
                if (m_PlayStart < 0 || clip == null) return false;
                return loop || Time.time - m_PlayStart < clip.length;
            }
        }

        public void Play() { m_PlayStart = Time.time; }
        public void Stop() { m_PlayStart = -1; }
    }

    // ---- rendering ----

    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector3 origin { get; set; }
        public Vector3 direction { get; set; }
    }

    // An orthographic camera over the screen: a world unit is (2 * orthographicSize / Screen.height) pixels.
    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsOfType<Camera>()) if (c.CompareTag("MainCamera") && c.enabled) return c;
                return null;
            }
        }

        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        /// <summary>
        /// Conversions through this scale use the whole screen and ignore rect. Unity maps screen
        /// points through the camera's viewport rect.
        /// </summary>
        float UnitsPerPixel { get { return 2f * orthographicSize / Screen.height; } }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = transform == null ? position : transform.InverseTransformPoint(position);
            return new Vector3(local.x / UnitsPerPixel + Screen.width / 2f, local.y / UnitsPerPixel + Screen.height / 2f, local.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 local = new Vector3((position.x - Screen.width / 2f) * UnitsPerPixel, (position.y - Screen.height / 2f) * UnitsPerPixel, position.z);
            return transform == null ? local : transform.TransformPoint(local);
        }
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 p = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(p, transform == null ? Vector3.forward : transform.forward);
        }
    }

    public class Canvas : Behaviour
    {
        // Layout is not computed here; nothing waits for it.
        public static void ForceUpdateCanvases() { }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
    }

    public class Renderer : Component
    {
        Material m_Material;

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        // Unity gives each renderer its own copy of the shared material when .material is first read.
        public Material sharedMaterial { get; set; }
        public Material material
        {
            get
            {
                if (m_Material == null && sharedMaterial != null) m_Material = new Material(sharedMaterial);
                return m_Material;
            }
            set { m_Material = value; sharedMaterial = value; }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }

    public class MeshFilter : Component
    {
        Mesh m_Mesh;
        public Mesh sharedMesh { get; set; }
        // Reading .mesh gives this filter its own copy of the shared mesh, as in Unity.
        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null && sharedMesh != null) m_Mesh = new Mesh { vertices = (Vector3[])sharedMesh.vertices.Clone(), bounds = sharedMesh.bounds };
                return m_Mesh;
            }
            set { m_Mesh = value; }
        }
    }

    // Nothing is drawn headless: Blit and the gizmos draw nothing.
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawCube(Vector3 center, Vector3 size) { }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Bounds localBounds { get; set; }
    }

    // ---- particles ----
    public class ParticleSystem : Component
    {
        public struct MainModule
        {
            internal ParticleSystem m_System;
            public float duration { get { return m_System.m_Duration; } set { m_System.m_Duration = value; } }
        }

        internal float m_Duration = 5f;
        internal bool m_Loop = true;

        public MainModule main { get { return new MainModule { m_System = this }; } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }

        public void Play() { Play(true); }
        public void Play(bool withChildren)
        {
        }
    }

    // ---- 2D physics: colliders are boxes on the XY plane; a ray hits the first box its origin is in ----
    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
        internal virtual bool Contains(Vector2 worldPoint) { return false; }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        internal override bool Contains(Vector2 worldPoint)
        {
            Vector3 local = transform.InverseTransformPoint(worldPoint);
            Vector2 p = new Vector2(local.x, local.y) - offset;
            return Math.Abs(p.x) <= size.x / 2f && Math.Abs(p.y) <= size.y / 2f;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
    }

    public static class Physics2D
    {
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
        {
            foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
                if (c.enabled && c.Contains(origin)) return new RaycastHit2D { collider = c };
            return new RaycastHit2D();
        }
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null) return new Vector2(worldPoint.x, worldPoint.y);
            Vector3 s = cam.WorldToScreenPoint(worldPoint);
            return new Vector2(s.x, s.y);
        }
    }
}
