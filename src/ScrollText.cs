/*
 * Scrolls a RectTransform continuously inside its parent at speed units per second. Start waits
 * one frame, pins anchors and pivot to a corner chosen by direction, and sets the start position
 * just beyond the parent's far edge. When the element moves more than its own size past the near
 * edge, Update jumps it back to start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class ScrollText : MonoBehaviour
{
    public enum Direction { Right, Left, Up, Down };

    private RectTransform trans;

    private Vector2 start, last;
    public Direction direction = Direction.Left;
    public float speed = 100.0f;
    private Vector2 curr;
    public bool scroll = true;

    // Start is called before the first frame update
    IEnumerator Start()
    {
        // trans stays null through this wait, so Update does nothing until setup finishes.
        yield return null;
        var parent = transform.parent.GetComponent<RectTransform>();
        trans = GetComponent<RectTransform>();
        // Left pins to the top-left corner, Right to the bottom-right, Down to the bottom-left and
        // Up to the top-right.
        trans.anchorMin = AnchorePos();
        trans.anchorMax = AnchorePos();
        trans.pivot = AnchorePos();
        SetStartPos();
        SetLastPos();

        curr = this.start;
        trans.anchoredPosition = this.start;
        // The height is set to the parent's height in every direction, after start and last have
        // been computed from the old size.
        trans.sizeDelta = new Vector2(trans.sizeDelta.x, parent.sizeDelta.y);
    }

    /// <summary>
    /// The element returns to the anchored origin, not to start, and scrolling continues from
    /// there.
    /// </summary>
    public void Restore()
    {
        if ( trans != null)
        {
            trans.anchoredPosition = Vector2.zero;
        }
        curr = Vector2.zero;
    }

    // Update is called once per frame
    void Update()
    {
        if( trans != null && scroll)
        {
            var track = MoveUnit() * speed * Time.deltaTime;
            var next = curr + track;
            // Example: scrolling Left with parent width 800 and element width 300 puts start at x
            // 800 and last at x -300. At speed 100 the element passes -300 after 11 s and jumps
            // back to 800.
            if ( isMoveOver(next) )
            {
                next = start;
            }
            curr = next;
            trans.anchoredPosition = curr;
        }
    }

    Vector2 AnchorePos()
    {
        switch( this.direction )
        {
            case Direction.Left: return new Vector2(0, 1);
            case Direction.Right: return new Vector2(1, 0);
            case Direction.Down: return new Vector2(0, 0);
            case Direction.Up: return new Vector2(1, 1);
            default: return new Vector2(0.5f, 0.5f);
        }
    }

    Vector2 MoveUnit()
    {
        switch (this.direction)
        {
            case Direction.Left: return Vector2.left;
            case Direction.Right: return Vector2.right;
            case Direction.Down: return Vector2.down;
            case Direction.Up: return Vector2.up;
            default: return Vector2.zero;
        }
    }

    void SetStartPos()
    {
        var parentRect = transform.parent.GetComponent<RectTransform>();
        // Only the scrolling axis is replaced; the other axis keeps the current position.
        start = trans.anchoredPosition;
        switch( this.direction )
        {
            case Direction.Left: start.x = parentRect.sizeDelta.x; break;
            case Direction.Right: start.x = -parentRect.sizeDelta.x; break;
            case Direction.Down: start.y = parentRect.sizeDelta.y; break;
            case Direction.Up: start.y = -parentRect.sizeDelta.y; break;
        }
    }

    void SetLastPos()
    {
        switch (this.direction)
        {
            // With the pivot on the leading edge, moving past minus the width leaves the element
            // fully outside the near side.
            case Direction.Left: last = trans.sizeDelta; last.x = -last.x; break;
            case Direction.Right: last = trans.sizeDelta; break;
            case Direction.Down: last = trans.sizeDelta; last.y = -last.y; break;
            case Direction.Up: last = trans.sizeDelta; break;
        }
    }

    bool isMoveOver( Vector2 pos )
    {
        switch (this.direction)
        {
            case Direction.Left: return pos.x < last.x;
            case Direction.Right: return pos.x > last.x;
            case Direction.Down: return pos.y < last.y;
            case Direction.Up: return pos.y > last.y;
            default: return false;
        }
    }

 }
