// Stand-in for Unity's UnityEngine.UI.CanvasScaler and GraphicRaycaster (uGUI). See README.md.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        [SerializeField] Vector2 m_ReferenceResolution = new Vector2(800, 600);
        [SerializeField] float m_MatchWidthOrHeight;

        public Vector2 referenceResolution { get { return m_ReferenceResolution; } set { m_ReferenceResolution = value; } }
        public float matchWidthOrHeight { get { return m_MatchWidthOrHeight; } set { m_MatchWidthOrHeight = value; } }
    }

    // Finds the graphics under a screen point among those below its object, for a screen-space overlay
    // canvas (world units are screen pixels): active, raycastTarget set, the point inside the
    // rectangle, and accepted by every ICanvasRaycastFilter from the graphic up to the canvas.
    // Front first: a graphic drawn later (further down the hierarchy) lies in front.
    public class GraphicRaycaster : BaseRaycaster
    {
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var hits = new List<Graphic>();
            Collect(transform, eventData.position, hits);
            for (int i = hits.Count - 1; i >= 0; i--)
            {
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = hits[i].gameObject,
                });
            }
        }

        void Collect(Transform t, Vector2 point, List<Graphic> hits)
        {
            if (!t.gameObject.activeInHierarchy) return;
            foreach (var g in t.GetComponents<Graphic>())
            {
                if (g.isActiveAndEnabled && g.raycastTarget && Contains(g.rectTransform, point) && Passes(t, point)) hits.Add(g);
            }
            for (int i = 0; i < t.childCount; i++) Collect(t.GetChild(i), point, hits);
        }

        static bool Contains(RectTransform rt, Vector2 point)
        {
            if (rt == null) return false;
            var corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            return point.x >= corners[0].x && point.x <= corners[2].x && point.y >= corners[0].y && point.y <= corners[2].y;
        }

        bool Passes(Transform t, Vector2 point)
        {
            for (; t != null; t = t.parent)
            {
                foreach (var f in t.GetComponents<ICanvasRaycastFilter>())
                {
                    var b = f as Behaviour;
                    if (b != null && !b.isActiveAndEnabled) continue;
                    if (!f.IsRaycastLocationValid(point, null)) return false;
                }
                if (t == transform) break;
            }
            return true;
        }
    }

    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }
}
