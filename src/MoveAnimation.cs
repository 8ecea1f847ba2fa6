/*
 * Moves transform.position in world space from start to end at constant speed over sec seconds,
 * then calls onFinished and optionally destroys the object. Setup stores a unit direction and a
 * linear distance curve, then restarts the move coroutine.
 */
using System.Collections;
using UnityEngine;

public class MoveAnimation : MonoBehaviour
{
    public Vector3 start = Vector3.zero; 
    public Vector3 end = Vector3.zero;
    Vector3 vec;
    float starttime;
    public float sec = 0.0f;
    public bool apoptosis = false;

    AnimationCurve animCurve;

    /// <summary>
    /// Move2dAnimation uses this same delegate type for its finish callback.
    /// </summary>
    public delegate void OnFinished(GameObject obj);
    public OnFinished onFinished;

    public void Setup(Vector3 start, Vector3 end, float sec, bool apoptosis, OnFinished onfinished)
    {
        this.start = start;
        this.end = end;
        this.sec = sec;
        this.apoptosis = apoptosis;
        this.onFinished = onfinished;
        this.vec = this.end - this.start;
        starttime = Time.time;
        var len = this.vec.magnitude;
        // A zero-length move starts nothing, so the callback and the destroy never happen.
        if ( len > 0.0f)
        {
            this.vec /= len;
            this.animCurve = AnimationCurve.Linear(0, 0, sec, len );
            StopAllCoroutines();
            StartCoroutine(move());
        }
    }

    /// <summary>
    /// Setup runs again here, replacing a move begun by a Setup call before Start with one using
    /// the current field values.
    /// </summary>
    private void Start()
    {
        this.Setup( start, end, sec, apoptosis, onFinished );
    }

    // Update is called once per frame
    void Update()
    {

    }

    IEnumerator move()
    {
        transform.position = start;
        while (Time.time - starttime < this.sec )
        {
            // The result is distance along vec; for a length of 6 over 3 s, it gives 2 at 1 s.
            float v = this.animCurve.Evaluate(Time.time - starttime);
            transform.position = start + this.vec * v;
            yield return null;
        }
        // The position snaps to end after the last frame.
        transform.position = end;
        if (onFinished != null){ onFinished(this.gameObject); }

        if ( apoptosis )
        {
            Destroy(this.gameObject);
        }
    }
}
