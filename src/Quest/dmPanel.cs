/*
 * Slides a UI panel sideways by its own width while fading its CanvasGroup in or out. Start
 * records the resting position and size and hides the panel, so Startup, SlideIn and SlideOut rely
 * on Start having run. Startup snaps the panel back into view.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace Quest {
	public class dmPanel : MonoBehaviour {
		private CanvasGroup canvasGroup_;

		public enum Slide : int {
			ToRight,
			ToLeft,
		}

		private Vector3 initialPos_;
		private float width_;
		private float height_;

		private AnimationCurve animeCurve_ = AnimationCurve.EaseInOut(0, 0, 1, 1);

		public void Startup() {
			transform.localPosition = initialPos_;
			canvasGroup_.alpha = 1;
			canvasGroup_.interactable = true;
		}

		public void SlideIn(Slide slide, float sec) {
			// ToLeft offsets by minus the width and ToRight by plus the width. With a width of 400
			// and a resting x of 0, SlideIn ToLeft moves from -400 to 0.
			float start = initialPos_.x + width_ * ((slide == Slide.ToLeft) ? -1 : 1);
			float end = initialPos_.x;
			StartCoroutine(ExecSlide(start, end, true, sec));
		}

		public void SlideOut(Slide slide, float sec) {
			float start = initialPos_.x;
			float end = initialPos_.x + width_ * ((slide == Slide.ToLeft) ? -1 : 1);
			StartCoroutine(ExecSlide(start, end, false, sec));
		}

		/// <summary>
		/// Input is off while the panel moves, progress follows an ease-in-out curve, y and z keep
		/// their current values, and the end position is set exactly. With sec at 0 or less the end
		/// state applies at once. After a slide-out the panel stays non-interactive.
		/// </summary>
		private IEnumerator ExecSlide(float from, float end, bool on, float sec) {
			var start = transform.localPosition;
			var toPos = transform.localPosition;
			start.x = from;
			toPos.x = end;
			var vec = toPos - start;

			float time = Time.time;
			float startAlpha;
			float vecAlpha;
			if (on) {
				startAlpha = 0;
				vecAlpha = 1;
			}
			else {
				startAlpha = 1;
				vecAlpha = -1;
			}
			canvasGroup_.interactable = false;
			while (Time.time - time < sec) {
				float t = (Time.time - time) / sec;
				float s = animeCurve_.Evaluate(t);
				canvasGroup_.alpha = startAlpha + s * vecAlpha;
				transform.localPosition = start + vec * s;
				yield return null;
			}
			transform.localPosition = toPos;
			if (on) {
				canvasGroup_.alpha = 1;
				canvasGroup_.interactable = true;
			}
			else {
				canvasGroup_.alpha = 0;
			}
		}

		// Start is called before the first frame update
		void Start() {
			var rectTransform = GetComponent<RectTransform>();
			canvasGroup_ = GetComponent<CanvasGroup>();
			initialPos_ = new Vector3(rectTransform.localPosition.x, rectTransform.localPosition.y, rectTransform.localPosition.z);
			width_ = rectTransform.rect.width;
			height_ = rectTransform.rect.height;
			canvasGroup_.alpha = 0;
			canvasGroup_.interactable = false;
		}

		// Update is called once per frame
		void Update() {

		}
	}
}
