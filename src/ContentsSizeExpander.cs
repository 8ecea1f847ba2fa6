/*
 * Sizes a UI RectTransform to enclose its active children, acting both as a layout element that
 * reports that size and as a self-controller that applies it. Unity's layout pass first calls
 * CalculateLayoutInputHorizontal and CalculateLayoutInputVertical to fill the shared size field.
 * It then calls SetLayoutHorizontal and SetLayoutVertical to apply that size on the axes that fit
 * allows. The RectTransform is cached in Start, so any call made before Start returns without
 * doing anything.
 */
using UnityEngine;
using UnityEngine.UI;

public class ContentsSizeExpander : MonoBehaviour, ILayoutSelfController, ILayoutElement {

    public enum Fit{
        Both,
        Horizontal,
        Vertical
    }

    public Fit fit;

    RectTransform my;

    public Vector2 Min = Vector2.zero;
    public Vector2 Padding = Vector2.zero;

    /// <summary>
    /// Holds the measured size between the calculate and set phases, and is reported as both the
    /// min and the preferred size.
    /// </summary>
    Vector2 size = Vector2.zero;

    Rect pos;
    
    public float flexibleHeight { get; } = 1;

    public float flexibleWidth  { get; } = 1;

    /// <summary>
    /// A priority of 10 lets these values win over layout elements of lower priority on the same
    /// object.
    /// </summary>
    public int layoutPriority { get; } = 10;

    public float minHeight { get { return size.y; } }

    public float minWidth { get { return size.x; } }

    public float preferredHeight { get { return size.y; } }

    public float preferredWidth { get { return size.x; } }
    
    public void CalculateLayoutInputHorizontal()
    {
        if (my == null){
            return;
        }

        // Example: with Min.x 0, active children with offsetMax.x 100 and 150 and one offsetMin.x
        // of -20, and Padding.x 10, the width is 150 + 20 + 10 = 180. min_x starts at 0, so only
        // negative left offsets widen the result.
        size.x = Min.x;

        float min_x = 0f;

        for (int i = 0;i < transform.childCount;i++){

            var cr = transform.GetChild(i).GetComponent<RectTransform>();

            float width    = cr.offsetMax.x;
            
            if (!cr.gameObject.activeInHierarchy){
                continue;
            }

            if (size.x < width){
                size.x = width;
            }

            if (cr.offsetMin.x < min_x){
                min_x = cr.offsetMin.x;
            }           
        }

        size.x -= min_x;
        size.x += Padding.x;
    }

    public void CalculateLayoutInputVertical()
    {
        if (my == null){
            return;
        }

        size.y = Min.y;

        float min_y = 0f;

        for (int i = 0;i < transform.childCount;i++){

            var cr = transform.GetChild(i).GetComponent<RectTransform>();

            float height    = cr.offsetMax.y;
            
            if (!cr.gameObject.activeInHierarchy){
                continue;
            }

            if (size.y < height){
                size.y = height;
            }

            if (cr.offsetMin.y < min_y){
                min_y = cr.offsetMin.y;
            }           
        }

        size.y -= min_y;
        size.y += Padding.y;

        // A computed height above 85 asks for another layout rebuild of this transform.
        if (size.y > 85f)
        {
            LayoutRebuilder.MarkLayoutForRebuild(my);
        }
    }

    private void Start()
    {
        my = GetComponent<RectTransform>();
    }

    public void SetLayoutHorizontal()
    {
        if (fit == Fit.Vertical){
            return;
        }
        if (my != null){
            my.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal , size.x);
        }
    }

    public void SetLayoutVertical()
    {
        if (fit == Fit.Horizontal){
            return;
        }

        if (my != null){
            my.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size.y);
        }
    }
}
