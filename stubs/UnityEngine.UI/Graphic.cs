// Stand-in for Unity's UnityEngine.UI.Graphic and MaskableGraphic (uGUI). See README.md.
// Nothing is drawn: a graphic keeps its color, material and flags; marking it dirty lets the mesh
// effects on the same object (BaseMeshEffect) rework a mesh built from the graphic's rectangle.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] Material m_Material;
        [SerializeField] bool m_RaycastTarget = true;

        public virtual Color color
        {
            get { return m_Color; }
            set
            {
                if (m_Color == value) return;
                m_Color = value;
                SetVerticesDirty();
            }
        }

        public virtual Material material
        {
            get { return m_Material; }
            set { m_Material = value; }
        }

        public virtual bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        // The mesh is rebuilt at once (there is no canvas update loop here) and handed to the mesh effects
        // of the object; the result is not drawn.
        public virtual void SetVerticesDirty()
        {
            if (!IsActive()) return;
            var vh = new VertexHelper();
            try
            {
                OnPopulateMesh(vh);
                foreach (var effect in GetComponents<IMeshModifier>()) effect.ModifyMesh(vh);
            }
            catch (System.Exception e)
            {
                // Unity rebuilds in its canvas update, which logs an exception and goes on.
                Debug.LogException(e, this);
            }
            vh.Dispose();
        }

        // One quad over the rectangle of the graphic, in its color.
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            var rt = rectTransform;
            Rect r = rt == null ? new Rect(0, 0, 0, 0) : rt.rect;
            var c = (Color32)color;
            vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(0, 0));
            vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(0, 1));
            vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(1, 1));
            vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(1, 0));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        public virtual void SetNativeSize() { }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetVerticesDirty();
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }
}
