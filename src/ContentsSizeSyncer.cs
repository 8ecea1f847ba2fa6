/*
 * Each frame copies another RectTransform's offsets, shifted by MinOffset and MaxOffset, onto this
 * one, so it matches that target's size and placement on the axes fit selects. Horizontal keeps
 * this object's own y offsets, Vertical keeps its own x offsets, and Both copies all four.
 */
using UnityEngine;

public class ContentsSizeSyncer : MonoBehaviour {

    [System.Serializable]
    public enum Fit{
        Both,
        Horizontal,
        Vertical
    }

    public Fit fit;

    public RectTransform SyncTransform;

    public Vector2 MinOffset;

    public Vector2 MaxOffset;

    RectTransform myRectTransform;

    // Use this for initialization
    void Start () {
        myRectTransform = GetComponent<RectTransform>();
    }
    
    // Update is called once per frame
    void Update () {
        UpdateRect();
    }

    void UpdateRect(){
        // Nothing happens until a target is assigned and Start has cached this RectTransform.
        if (SyncTransform == null || myRectTransform == null){
            return;
        }

        var parentRect = SyncTransform.rect;

        var mymin = SyncTransform.offsetMin + MinOffset;
        var mymax = SyncTransform.offsetMax + MaxOffset;

        switch(fit){
            case Fit.Horizontal:
                mymin.y = myRectTransform.offsetMin.y;
                mymax.y = myRectTransform.offsetMax.y;
            break;

            case Fit.Vertical:
                mymin.x = myRectTransform.offsetMin.x;
                mymax.x = myRectTransform.offsetMax.x;
            break;

            default:
            break;
        }        

        myRectTransform.offsetMin = mymin;   
        myRectTransform.offsetMax = mymax;   
    }
}
