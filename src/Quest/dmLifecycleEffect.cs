/*
 * Plays this object's PlayableDirector timeline from its start, if one exists, and destroys the
 * object after the timeline's duration, or after 1 s without a director. A callback stored in
 * action runs once, from Update, 0.2 s after Start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

namespace Quest {
	public class dmLifecycleEffect : MonoBehaviour {
		public delegate void Action();

		private Action action;

		private float delay = 0.2f;

		private float wakeup_ = 0.0f;
		private bool call_ = false;
		private bool done_ = false;

		// Use this for initialization
		void Start() {
			wakeup_ = Time.time;

        float duration = 1f;
        var director = GetComponent<PlayableDirector>();
        if (director != null)
        {
            duration = (float)director.duration;
            
            //タイムラインの最初から再生する
            director.initialTime = 0;
            director.Play(director.playableAsset, DirectorWrapMode.Hold);
        }

			StartCoroutine(WaitAndDestroy(duration));
		}

		IEnumerator WaitAndDestroy(float sec = 1) {
			yield return new WaitForSeconds(sec);
			done_ = true;
		}

		void Update() {
			if (!call_ && Time.time >= wakeup_ + delay) {
				call_ = true;
				if (action != null) {
					action();
				}
			}

			// Destruction also waits for the callback moment, so the object lives at least 0.2 s.
			if (done_ && call_) {
            Destroy(this.gameObject);
			}
		}
	}

}
