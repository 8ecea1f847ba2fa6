/*
 * Turns ScrollRect into a horizontal pager in which page n sits at content x = -n * pageWidth.
 * Drags, arrow clicks and MovePage stop the built-in inertia, then tween
 * content.anchoredPosition.x to the chosen page over 0.2 s with iTween. iTween calls OnUpdatePos,
 * OnStart and OnComplete back by name on this GameObject. Each move writes its target into
 * prevPageIndex, and the slide events report that value. SetPage jumps without a tween.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// 	<para>PageScrollRect class derives from ScrollRect and supports several features</para>
/// 	<para>PageScrollRect supports page slide feature.</para>
/// 	<para>User can sets every page width by the field 'pageWidth' or by first child of 'content'.</para>
/// 	<para>Please to use 'SetPage(index)' to initial position.</para>
/// 	<para>PageScrollRect can to notify when slide start or finish to reference 'Slide Event'</para>
/// 	<para>PageScrollRect has Drag Event that includes drag start and end.</para>
/// 	<para>However, It is possible to set whether allow for dragging or not by ondragpermit method.</para>
/// </summary>
public class PageScrollRect : ScrollRect
{
    //具体到每页的宽度
    public float pageWidth = 0;

    /// <summary>
    /// Holds the page that the last move targeted. OnEndDrag compares against it, and the arrows
    /// step from it rather than from where content is.
    /// </summary>
    private int prevPageIndex;

    /// <summary>
    /// This is an optional veto for page changes made by dragging; when it is null, every change is
    /// allowed.
    /// </summary>
    public OnDragPermitter onDragPermit;

    public SlideEvent OnSlideStart = new SlideEvent ();

    public SlideEvent OnSlideFinish = new SlideEvent ();

    public DragEvent OnDragStart = new DragEvent ();

    public DragEvent OnDragEnd = new DragEvent ();

    protected override void Awake ()
    {
        base.Awake ();
        // When pageWidth is left at 0, the first child's sizeDelta.x is used instead; that value
        // equals the child's width only when its horizontal anchors coincide.
        if(pageWidth == 0 && content.childCount > 0){
            RectTransform firstChild = content.GetChild(0).GetComponent<RectTransform> ();
            if (firstChild != null) {
                pageWidth = firstChild.sizeDelta.x;
            }
        }
    }

    public void SetPage (int pageIndex)
    {
        StopMovement ();
        Vector2 newPos = content.anchoredPosition;
        // For example, pageWidth 640 and pageIndex 2 give x = -1280, and y is kept.
        newPos.x = pageWidth * pageIndex * -1;
        content.anchoredPosition = newPos;
        prevPageIndex = pageIndex;
        OnSlideFinish.Invoke (pageIndex);
    }

    public void MovePage (int pageIndex)
    {
        StopMovement ();

        // Tweens x for 0.2 s with easing. iTween calls OnUpdatePos at each step and OnStart and
        // OnComplete at the ends, finding each by method name on this GameObject.
        iTween.ValueTo (gameObject,
            iTween.Hash (
                "from", content.anchoredPosition.x,
                "to", pageWidth * pageIndex * -1,
                "delay", 0,
                "time", 0.2f,
                "easeType", iTween.EaseType.easeInOutSine,
                "onupdatetarget", gameObject,
                "onupdate", "OnUpdatePos",
                "onstarttarget", gameObject,
                "onstartparams", this,
                "onstart", "OnStart",
                "oncompletetarget", gameObject,
                "oncompleteparams", this,
                "oncomplete", "OnComplete"
            )
        );
        // The start and finish events read this value, so it holds the target once this method
        // returns.
        prevPageIndex = pageIndex;
    }

    public override void OnBeginDrag (PointerEventData eventData)
    {
        base.OnBeginDrag (eventData);
        OnDragStart.Invoke (eventData);
    }

    public override void OnEndDrag (PointerEventData eventData)
    {
        base.OnEndDrag (eventData);
        // Zeroing the inertia left by the drag lets the tween alone move the content.
        StopMovement ();
        // calc page index
        int pageIndex;
        Vector2 pos = content.anchoredPosition;
        // Finds the page nearest to where content was released. For example, pageWidth 640 and x =
        // -900 give RoundToInt(-1.41) = -1, which is page 1.
        pageIndex = Mathf.RoundToInt (pos.x / pageWidth) * -1;

        // check moving distance.
        if (pageIndex == prevPageIndex && Mathf.Abs(eventData.delta.x) >= 10.0f) {
            pageIndex += ((int)Mathf.Sign (eventData.delta.x) * -1);
        }

        // The permitter is asked only when the page would change; if it returns false, the content
        // snaps back to the previous page.
        if( onDragPermit != null && pageIndex != prevPageIndex && onDragPermit(this, pageIndex, prevPageIndex) == false){
            pageIndex = prevPageIndex;
        }

        iTween.ValueTo (gameObject,
            iTween.Hash (
                "from", content.anchoredPosition.x,
                "to", pageIndex * pageWidth * -1,
                "delay", 0,
                "time", 0.2f,
                "easeType", iTween.EaseType.easeInOutSine,
                "onupdatetarget", gameObject,
                "onupdate", "OnUpdatePos",
                "onstarttarget", gameObject,
                "onstartparams", this,
                "onstart", "OnStart",
                "oncompletetarget", gameObject,
                "oncompleteparams", this,
                "oncomplete", "OnComplete"
            )
        );
        prevPageIndex = pageIndex;
        // Raised after the snap tween has started and prevPageIndex has been updated.
        OnDragEnd.Invoke (eventData);
    }
    public void OnClickArrowRight()
    {
        StopMovement();

        // Steps from the last targeted page, so each click made during a slide advances one more
        // page.
        int pageIndex = prevPageIndex;
        pageIndex++;

        iTween.ValueTo(gameObject,
            iTween.Hash(
                "from", content.anchoredPosition.x,
                "to", pageIndex * pageWidth * -1,
                "delay", 0,
                "time", 0.2f,
                "easeType", iTween.EaseType.easeInOutSine,
                "onupdatetarget", gameObject,
                "onupdate", "OnUpdatePos",
                "onstarttarget", gameObject,
                "onstartparams", this,
                "onstart", "OnStart",
                "oncompletetarget", gameObject,
                "oncompleteparams", this,
                "oncomplete", "OnComplete"
            )
        );
        prevPageIndex = pageIndex;
    }

    public void OnClickArrowLeft()
    {
        Debug.Log("start");
        StopMovement();

        int pageIndex = prevPageIndex;
        pageIndex--;
        Debug.Log("PageIndex: " + pageIndex);
        iTween.ValueTo(gameObject,
            iTween.Hash(
                "from", content.anchoredPosition.x,
                "to", pageIndex * pageWidth * -1,
                "delay", 0,
                "time", 0.2f,
                "easeType", iTween.EaseType.easeInOutSine,
                "onupdatetarget", gameObject,
                "onupdate", "OnUpdatePos",
                "onstarttarget", gameObject,
                "onstartparams", this,
                "onstart", "OnStart",
                "oncompletetarget", gameObject,
                "oncompleteparams", this,
                "oncomplete", "OnComplete"
            )
        );
        prevPageIndex = pageIndex;
    }

    void OnUpdatePos (float pos)
    {
        content.anchoredPosition = new Vector2 (pos, content.anchoredPosition.y);
    }

    void OnStart (object param)
    {
        OnSlideStart.Invoke (prevPageIndex);
    }

    void OnComplete (object param)
    {
        OnSlideFinish.Invoke (prevPageIndex);
    }

    /// <summary>
    /// Receives the proposed page and the current page; returning false vetoes the move.
    /// </summary>
    public delegate bool OnDragPermitter(PageScrollRect pageScrollRect, int targetPage, int previousPage);

    public class SlideEvent : UnityEvent<int>
    {
    }

    public class DragEvent : UnityEvent<PointerEventData>
    {
    }
}
