/*
 * Fades an Image's alpha along an animation curve over time seconds, counted from Start, and keeps
 * the RGB of color. At the end it holds the curve's final value and destroys the object if
 * autoclose is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class FlashEffect : MonoBehaviour
{
	public Color color = Color.white;
	public float time = 2f;
	public AnimationCurve curve;

	public bool autoclose = true;

	Image image;
	float start;

	private void Start()
	{
		this.image = GetComponent<Image>();
		this.start = Time.time;
	}

	void Update()
	{
		var now = Time.time;
		var current = now - this.start;
		var color = this.color;
		// Once the elapsed time reaches time, alpha is pinned to the curve's value at 1, so a late
		// frame never samples past the curve's end.
		if( current >= this.time ) {
			color.a = this.curve.Evaluate(1f);
			this.image.color = color;
			if( this.autoclose == true ) {
				Destroy(gameObject);
			}
		}
		else {
			var curveAlpha = this.curve.Evaluate( current / this.time );
			color.a = curveAlpha;
			this.image.color = color;
		}

	}
}
