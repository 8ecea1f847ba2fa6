// Stand-in for the Post-processing stack v1's UnityEngine.PostProcessing.GraphicsUtils. See README.md.
namespace UnityEngine.PostProcessing
{
    public static class GraphicsUtils
    {
        public static void Destroy(Object obj)
        {
            if (obj != null)
            {
                Object.Destroy(obj);
            }
        }
    }
}
