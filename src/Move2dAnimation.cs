/*
 * Moves a RectTransform's anchoredPosition from start to end at constant speed over sec seconds,
 * then calls onFinished and optionally destroys the object. Setup stores the unit direction and a
 * linear curve from distance 0 to the full length, then restarts the move coroutine.
 */
using System.Collections;
using UnityEngine;

public class Move2dAnimation : MonoBehaviour
{
    public Vector2 start;
    public Vector2 end;
    public float sec;
    Vector2 vec;
    float starttime;
    public bool apoptosis = false;

    AnimationCurve animCurve;

    public MoveAnimation.OnFinished onFinished;

    private RectTransform rect;

    public void Setup(Vector2 start, Vector2 end, float sec, bool apoptosis, MoveAnimation.OnFinished onfinished)
    {
        // The RectTransform is fetched once and reused on later Setup calls.
        if( rect == null)
        {
            rect = GetComponent<RectTransform>();
        }
        this.start = start;
        this.end = end;
        this.sec = sec;
        this.apoptosis = apoptosis;
        this.onFinished = onfinished;
        this.vec = this.end - this.start;
        starttime = Time.time;
        var len = this.vec.magnitude;
        // When start equals end, no coroutine starts, so onFinished is never called and the object
        // is not destroyed.
        if (len > 0.0f)
        {
            this.vec /= len;
            this.animCurve = AnimationCurve.Linear(0, 0, sec, len);
            StopAllCoroutines();
            StartCoroutine(move());
        }
    }

    /// <summary>
    /// Start re-runs Setup with the inspector values; a run begun by calling Setup before Start
    /// is replaced here.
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
        rect.anchoredPosition = start;
        while (Time.time - starttime < this.sec)
        {
            // The curve maps elapsed time to distance travelled. For example, with length 200 and
            // sec 2, at 0.5 s it gives 50 along vec.
            float v = this.animCurve.Evaluate(Time.time - starttime);
            rect.anchoredPosition = start + this.vec * v;
            yield return null;
        }
        // The last frame snaps exactly to end, whatever the final curve step was.
        rect.anchoredPosition = end;
        if (onFinished != null) { onFinished(this.gameObject); }

        if (apoptosis)
        {
            Destroy(this.gameObject);
        }
        dmDebug.Log("ANIME DONE:" + apoptosis.ToString());
    }
}
