/*
 * Fires OnLongTouch when a press on this object's collider is still held after threshold seconds.
 * OnMouseDown sets down_ and restarts the timer coroutine, and OnMouseExit or OnMouseUp clear
 * down_. When the wait ends, the event fires only if down_ is still set and the first hit of an
 * EventSystem raycast at the mouse position belongs to this object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

[RequireComponent(typeof(BoxCollider2D))]
public class LongTouchHandler: MonoBehaviour
{
    [System.Serializable]
    public class LongTouchEvent : UnityEvent { }
    public LongTouchEvent OnLongTouch;

    private bool down_ = false;

    private Coroutine routine_;

    public float threshold = 1.0f;

    public void Setup(UnityAction call, float threshold = 1.0f)
    {
        OnLongTouch.AddListener(call);
        this.threshold = threshold;
    }

    void OnMouseDown()
    {

        dmDebug.Log("OnMouseDown");
        down_ = true;
        // Stopping the earlier wait makes a new press start a fresh timer instead of running two
        // checks at once.
        if( routine_ != null)
        {
            StopCoroutine(routine_);
        }
        routine_ = StartCoroutine(LongTouchCheckRoutine());
    }

    void OnMouseExit()
    {
        dmDebug.Log("OnMouseExit");
        down_ = false;
    }

    void OnMouseUp()
    {
        dmDebug.Log("OnMouseUp");
        down_ = false;
    }

    IEnumerator LongTouchCheckRoutine()
    {
        yield return new WaitForSeconds(threshold);
        if (down_ && IsUGUIHit())
        {
            OnLongTouch.Invoke();
        }
        down_ = false;
    }

    private bool IsUGUIHit()
    {
        var pointer = new PointerEventData(EventSystem.current);
        pointer.position = Input.mousePosition;
        List<RaycastResult> rs = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pointer, rs);
       // FindIndex must return exactly 0: -1 means no hit belongs to this handler, and a higher
       // index means another UI object was hit first.
       return rs.FindIndex((RaycastResult r)=> { var handler = r.gameObject.GetComponentInParent<LongTouchHandler>(); return handler != null && handler.gameObject == this.gameObject; }) == 0;
    }
}
