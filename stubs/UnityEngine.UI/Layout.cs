// Stand-in for Unity's uGUI layout system (UnityEngine.UI: ILayoutElement, ILayoutController,
// LayoutRebuilder, LayoutGroup, GridLayoutGroup). See README.md.
// A rebuild runs at once (there is no canvas update here): the layout elements under the rect work
// out their sizes, children first, then the layout controllers set them, parents first; horizontal
// before vertical, as in Unity. A rect marked again during its own rebuild waits for the next mark.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
    }

    public interface ILayoutController
    {
        void SetLayoutHorizontal();
        void SetLayoutVertical();
    }

    public interface ILayoutGroup : ILayoutController { }

    public interface ILayoutSelfController : ILayoutController { }

    public class LayoutRebuilder
    {
        static readonly HashSet<RectTransform> rebuilding = new HashSet<RectTransform>();

        /// <summary>
        /// Unity rebuilds from the topmost enclosing layout group above the rect; this stub starts
        /// at the given rect.
        /// </summary>
        public static void MarkLayoutForRebuild(RectTransform rect)
        {
            if (rect == null || rebuilding.Contains(rect)) return;
            Rebuild(rect);
        }

        static void Rebuild(RectTransform layoutRoot)
        {
            if (!rebuilding.Add(layoutRoot)) return;
            try
            {
                var elements = new List<ILayoutElement>();
                var controllers = new List<ILayoutController>();
                Collect(layoutRoot, elements, controllers);
                // Collected parents first: elements are worked out in reverse, children first.
                for (int i = elements.Count - 1; i >= 0; i--) elements[i].CalculateLayoutInputHorizontal();
                foreach (var c in controllers) c.SetLayoutHorizontal();
                for (int i = elements.Count - 1; i >= 0; i--) elements[i].CalculateLayoutInputVertical();
                foreach (var c in controllers) c.SetLayoutVertical();
            }
            finally
            {
                rebuilding.Remove(layoutRoot);
            }
        }

        static void Collect(Transform t, List<ILayoutElement> elements, List<ILayoutController> controllers)
        {
            if (!t.gameObject.activeInHierarchy) return;
            foreach (var b in t.GetComponents<Behaviour>())
            {
                if (!b.enabled) continue;
                var e = b as ILayoutElement;
                if (e != null) elements.Add(e);
                var c = b as ILayoutController;
                if (c != null) controllers.Add(c);
            }
            for (int i = 0; i < t.childCount; i++) Collect(t.GetChild(i), elements, controllers);
        }
    }

    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();

        public RectOffset padding
        {
            get { return m_Padding; }
            set { m_Padding = value; SetDirty(); }
        }

        protected RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        public virtual void CalculateLayoutInputHorizontal() { }
        public abstract void CalculateLayoutInputVertical();
        /// <summary>
        /// Every size is 0 in this stub; Unity's layout groups work out minimum, preferred and
        /// flexible sizes from their children and padding.
        /// </summary>
        public virtual float minWidth { get { return 0f; } }
        public virtual float preferredWidth { get { return 0f; } }
        public virtual float flexibleWidth { get { return 0f; } }
        public virtual float minHeight { get { return 0f; } }
        public virtual float preferredHeight { get { return 0f; } }
        public virtual float flexibleHeight { get { return 0f; } }
        public virtual int layoutPriority { get { return 0; } }
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();

        protected void SetDirty()
        {
            if (IsActive()) LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
        }
    }

    // Lays the active children out in cells of cellSize, left to right and top to bottom, in as
    // many columns as fit the width.
    public class GridLayoutGroup : LayoutGroup
    {
        [SerializeField] Vector2 m_CellSize = new Vector2(100, 100);
        [SerializeField] Vector2 m_Spacing = Vector2.zero;

        public Vector2 spacing
        {
            get { return m_Spacing; }
            set { m_Spacing = value; SetDirty(); }
        }

        public override void CalculateLayoutInputVertical() { }

        public override void SetLayoutHorizontal() { Place(); }

        public override void SetLayoutVertical() { Place(); }

        /// <summary>
        /// Unity's grid also has a start corner, a start axis, child alignment and a row or column
        /// constraint; this stub always fills from the top left, in as many columns as fit the
        /// width.
        /// </summary>
        void Place()
        {
            var rt = rectTransform;
            if (rt == null) return;
            float width = rt.rect.width - m_Padding.left - m_Padding.right;
            int columns = Mathf.Max(1, Mathf.FloorToInt((width + m_Spacing.x) / (m_CellSize.x + m_Spacing.x)));
            int n = 0;
            for (int i = 0; i < rt.childCount; i++)
            {
                var child = rt.GetChild(i) as RectTransform;
                // Unity also skips children whose LayoutElement has ignoreLayout set; this stub
                // places every active RectTransform child.
                if (child == null || !child.gameObject.activeInHierarchy) continue;
                int col = n % columns, row = n / columns;
                child.anchorMin = new Vector2(0f, 1f);
                child.anchorMax = new Vector2(0f, 1f);
                child.sizeDelta = m_CellSize;
                child.anchoredPosition = new Vector2(
                    m_Padding.left + col * (m_CellSize.x + m_Spacing.x) + m_CellSize.x * child.pivot.x,
                    -(m_Padding.top + row * (m_CellSize.y + m_Spacing.y) + m_CellSize.y * (1f - child.pivot.y)));
                n++;
            }
        }
    }
}
