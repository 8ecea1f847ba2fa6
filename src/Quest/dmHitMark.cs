/*
 * Plays a one-shot hit effect and then removes it. It plays an attached PlayableDirector or, if
 * there is none, every child particle system. Update returns the effect to its owning pool, or
 * destroys it when it has no pool, once its lifetime has passed since wake-up. OnEnable restarts
 * playback and the clock, so a pooled instance starts fresh each time it is reused.
 */
namespace Quest 
{
    using UnityEngine;
    using UnityEngine.Playables;

    public class dmHitMark : MonoBehaviour
    {
        dmQuest.ObjectPool<dmHitMark> owner_;
        PlayableDirector playable_;
        ParticleSystem[] particles_;
        float wakeup_;
        float lifecycle_ = 1.0f;
        float scale_ = 1.0f;

        public dmQuest.ObjectPool<dmHitMark> owner {
            get { return owner_; }
            set { owner_ = value; }
        }

        public float scale {
            get { return scale_; }
            set { SetScale(value); }
        }

        public float lifecycle {
            get { return lifecycle_; }
            set { lifecycle_ = value; }
        }

        void Start()
        {
            wakeup_ = Time.time;
            playable_ = GetComponent<PlayableDirector>();
            if (playable_ != null) {
                playable_.Play(playable_.playableAsset, DirectorWrapMode.None);
                // With a timeline, the lifetime is the timeline's duration.
                lifecycle = (float)playable_.duration;
            } else {
				//　パーティクルの実行
				lifecycle_ = 1.0f;
				particles_ = GetComponentsInChildren<ParticleSystem>();
				if (particles_ != null) {
					//　それぞれのパーティクルを再生
					foreach(var particle in particles_) {
						// The lifetime becomes the longest particle duration but never less than
						// one second: durations of 0.5 and 2.0 give 2.0.
						if (lifecycle_ < particle.main.duration)
							lifecycle_ = particle.main.duration;

						particle.Play();
					}
				}
            }
		}

        void OnEnable()
        {
            if (playable_ != null) {
                playable_.Play(playable_.playableAsset, DirectorWrapMode.None);
            }

			//　パーティクルの実行
			if (particles_ != null) {
				//　それぞれのパーティクルを再生
				foreach(var particle in particles_) {
					particle.Play();
				}
			}
            // On first activation OnEnable runs before Start, while playable_ and particles_ are
            // still null, so Start handles the first playback.
            wakeup_ = Time.time;
        }

        void Update()
        {
            if (Time.time >= (wakeup_ + lifecycle)) {
                if (owner != null) {
                    owner.Push(this);
                } else {
                    GameObject.Destroy(gameObject);
                }
            }
        }

        void SetScale(float scale)
        {
            // The exact comparison skips writing the transform when the scale has not changed.
            if (scale == scale_) {
                return;
            }
            
            var newScale = new Vector3(scale, scale, scale);
            transform.localScale = newScale;
            scale_ = scale;
        }
	}
}
