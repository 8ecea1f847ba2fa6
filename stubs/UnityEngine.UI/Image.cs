// Stand-in for Unity's UnityEngine.UI.Image and RawImage (uGUI). See README.md.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        /// <summary>
        /// Unity also has Sliced and Tiled image types and three more fill methods.
        /// </summary>
        public enum Type { Simple, Filled = 3 }
        public enum FillMethod { Horizontal, Radial360 = 4 }

        [SerializeField] Sprite m_Sprite;
        [SerializeField] Type m_Type = Type.Simple;
        [SerializeField] FillMethod m_FillMethod = FillMethod.Radial360;
        [SerializeField] float m_FillAmount = 1f;
        [SerializeField] int m_FillOrigin;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set
            {
                if (m_Sprite == value) return;
                m_Sprite = value;
                SetVerticesDirty();
            }
        }

        public Type type { get { return m_Type; } set { m_Type = value; SetVerticesDirty(); } }
        public FillMethod fillMethod { get { return m_FillMethod; } set { m_FillMethod = value; SetVerticesDirty(); } }

        // Kept within 0..1 as Unity does.
        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); SetVerticesDirty(); }
        }

        /// <summary>
        /// Unity marks the vertices dirty when the fill origin is set; this stub does not.
        /// </summary>
        public int fillOrigin { get { return m_FillOrigin; } set { m_FillOrigin = value; } }

        // The rectangle takes the sprite's size in pixels.
        public override void SetNativeSize()
        {
            var s = m_Sprite;
            var rt = rectTransform;
            if (s == null || rt == null) return;
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = new Vector2(s.rect.width, s.rect.height);
        }
    }

    public class RawImage : MaskableGraphic
    {
    }
}
