// Stand-in for Unity's UnityEngine.UIVertex (the vertex of a UI mesh). See README.md.
namespace UnityEngine
{
    public struct UIVertex
    {
        public Vector3 position;

        public static UIVertex simpleVert = new UIVertex
        {
            position = Vector3.zero,
        };
    }
}
