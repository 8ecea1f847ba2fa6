/*
 * Volume options dialog. Each of the three sliders holds a step, and dividing it by 10 gives a
 * volume fraction. That fraction is written to the matching global volume, shown as one or two
 * digit sprites and passed on through a UnityEvent. Start fills the sliders from the current
 * volumes before wiring their listeners, then notifies every dmOptionReceiver in the scene and
 * loads a sample voice clip for the voice slider to play. Closing runs the close animation,
 * notifies the receivers again and destroys the dialog.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.Events;

namespace MyRoom
{
	public class dmOptionDialog : MonoBehaviour
	{
		[System.Serializable]
		public class VolumeSlider
		{
			public Slider	slider;
			public Image	image10;
			public Image	image01;
		}

		[System.Serializable]
		public class OnChangeVolumeEvent : UnityEvent<float>
		{
		}
		public OnChangeVolumeEvent	onChangeBgmVolume = new OnChangeVolumeEvent();
		public OnChangeVolumeEvent	onChangeSeVolume = new OnChangeVolumeEvent();
		public OnChangeVolumeEvent	onChangeVoiceVolume = new OnChangeVolumeEvent();

		public VolumeSlider	bgm;
		public VolumeSlider	se;
		public VolumeSlider	voice;

		public Sprite[]	numberSprites;

		public Button	DownloadButton;
		public Button	CloseButton;

		public dmFullDownloadConfirmDialog	ConfirmDialog;

		/// <summary>
		/// Set from outside through voicescriptSource. While this source is playing, voice slider
		/// changes only adjust its volume and do not start the sample.
		/// </summary>
		AudioSource	voicescriptSource_;
		/// <summary>
		/// Created only when the sample clip loads. It stays null otherwise, and then the voice
		/// slider plays nothing.
		/// </summary>
		AudioSource	voiceSource_;
		public AudioSource voicescriptSource {
			set { voicescriptSource_ = value; }
		}

		public void OnChangeBgmVolume(float volume)
		{
			// Turns the slider step into a fraction, e.g. 7 becomes 0.7. The event receives the
			// fraction, while the digit display gets the raw step.
			float vol = volume / 10.0f;
			dmBGM.volume = vol;

			OnChangeVolume(bgm, volume);

			onChangeBgmVolume.Invoke(vol);
		}

		public void OnChangeSeVolume(float volume)
		{
			float vol = volume / 10.0f;
			dmSe.volume = vol;

			OnChangeVolume(se, volume);

			onChangeSeVolume.Invoke(vol);
            // Plays a tap so the new SE volume is heard at once.
            dmSe.Instance.PlayTap1();
        }

        public void OnChangeVoiceVolume(float volume)
		{
			float vol = volume / 10.0f;
			dmVoice.volume = vol;

			if(voicescriptSource_ != null)	voicescriptSource_.volume = vol;
			if(voiceSource_ != null){
				// The sample starts only when no script voice is playing, so it is not played over
				// one.
				if(voicescriptSource_ == null || voicescriptSource_.isPlaying == false){
					voiceSource_.volume = vol;
					voiceSource_.Play();
				}
			}

			OnChangeVolume(voice, volume);

			onChangeVoiceVolume.Invoke(vol);
		}

		private void OnChangeVolume(VolumeSlider slider, float volume)
		{
			// Digits come from the floored step. For 10, the tens image shows numberSprites[1] and
			// the ones image shows numberSprites[0]. Below 10 the tens image is hidden.
			int sx10 = Mathf.FloorToInt(volume);
			if(sx10 >= 10){
				slider.image01.sprite = numberSprites[sx10 % 10];
				slider.image10.sprite = numberSprites[sx10 / 10];
				slider.image10.gameObject.SetActive(true);
			}else{
				slider.image01.sprite = numberSprites[sx10];
				slider.image10.gameObject.SetActive(false);
			}
		}

		private void SetVolume(VolumeSlider slider, float volume)
		{
			slider.slider.value = volume;
			OnChangeVolume(slider, volume);
		}

		private void Start()
		{
			dmBGM.Get();
			dmSe.Get();

			SetVolume(bgm, Mathf.FloorToInt(dmBGM.volume * 10.0f));
			SetVolume(se, Mathf.FloorToInt(dmSe.volume * 10.0f));
			SetVolume(voice, Mathf.FloorToInt(dmVoice.volume * 10.0f));

			// Listeners are added after the initial SetVolume calls, so filling the sliders does
			// not write volumes back, play the tap SE or start the voice sample.
			bgm.slider.onValueChanged.AddListener(OnChangeBgmVolume);
			se.slider.onValueChanged.AddListener(OnChangeSeVolume);
			voice.slider.onValueChanged.AddListener(OnChangeVoiceVolume);

			CloseButton.onClick.AddListener(OnClick);
			DownloadButton.onClick.AddListener(OnDownload);

			//	登録されたレシーバに通知.
			foreach(dmOptionReceiver	receiver in GameObject.FindObjectsOfType<dmOptionReceiver>()){
				receiver.onOptionStart.Invoke(this);
			}

			StartCoroutine(LoadSampleVoice());
		}

		IEnumerator LoadSampleVoice()
		{
			yield return dmBundleManager.Get().LoadAsset<AudioClip>("voice/", "d0002_rena_0/d0002_rena_0_attack3.bundle", "D0002_rena_0_Attack3", (clip, r, m) =>
			{
				if(clip != null){
					voiceSource_ = gameObject.AddComponent<AudioSource>();
					voiceSource_.loop = false;
					voiceSource_.playOnAwake = false;
					voiceSource_.clip = clip;
				}
			});
			yield break;
		}

		void OnClick()
		{
			Animator	anim = GetComponent<Animator>();
			if(anim != null){
				anim.SetTrigger("window_close");
				Invoke("Close", 0.4f);
			}else{
				Close();
			}
		}

		void Close()
		{
			//	登録されたレシーバに通知.
			foreach(dmOptionReceiver	receiver in GameObject.FindObjectsOfType<dmOptionReceiver>()){
				receiver.onOptionFinish.Invoke(this);
			}

			Destroy(gameObject);
		}

		void OnDownload()
		{
			Instantiate(ConfirmDialog, GameObject.Find("Canvas").GetComponent<RectTransform>());
		}
	}
}
