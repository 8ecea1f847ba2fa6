// Stand-in for Unity's UnityEngine.UI.Text (uGUI). See README.md.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = string.Empty;
        [SerializeField] int m_FontSize = 14;

        public virtual string text
        {
            get { return m_Text; }
            set
            {
                value = value ?? string.Empty;
                if (m_Text == value) return;
                m_Text = value;
                SetVerticesDirty();
            }
        }

        // One quad of six vertices per visible character, laid left to right at the font size, so
        // that mesh effects see a mesh of the text's shape.
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            var c = (Color32)color;
            float x = 0f;
            float h = m_FontSize;
            foreach (char ch in m_Text)
            {
                if (char.IsWhiteSpace(ch)) { x += h * 0.5f; continue; }
                int i = vh.currentVertCount;
                vh.AddVert(new Vector3(x, 0f), c, new Vector2(0, 0));
                vh.AddVert(new Vector3(x, h), c, new Vector2(0, 1));
                vh.AddVert(new Vector3(x + h, h), c, new Vector2(1, 1));
                vh.AddVert(new Vector3(x + h, 0f), c, new Vector2(1, 0));
                vh.AddTriangle(i, i + 1, i + 2);
                vh.AddTriangle(i + 2, i + 3, i);
                x += h;
            }
        }
    }
}
