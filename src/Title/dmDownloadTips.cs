/*
 * Runs the download screen. In Compact mode it first loads a fixed sequence of spec data sets with
 * a step counter. It then downloads the file list chosen by the scene's genre while a rotating
 * tips panel is shown. Start prepares the UI, picks the genre, optionally awaits LoadSpec, builds
 * a tips enumerator at a random position and starts LoadData. The tipsLoading flag is shared by
 * Update, the next/prev handlers and LoadTips, so no tip switch starts while one is still loading
 * in. Download progress comes back through SetupProgress, which only moves the bar forward.
 */
using Menu;
using System.Collections;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Title
{
	public class dmDownloadTips: MonoBehaviour
	{
		public GameObject TipsWindow;
		public Animator TipsAnimator;
		public TextMeshProUGUI TitleText;
		public TextMeshProUGUI FullText;
		public TextMeshProUGUI HalfText;
		public Image ScreenShotImage;
		public RectTransform ProgressBarImage;
		public TextMeshProUGUI ProgressPercentText;
		public dmLoadingParts LoadingParts;
		public GameObject DebugDownloadFiles;
		public TextMeshProUGUI SpecDownloadProgressText;
		public AudioClip bgm;

		/// <summary>
		/// Full bar width in UI units; the drawn width is this value times ratio.
		/// </summary>
		private const float ProgressBarWidth = 1582.19f;
		private int spec_index = 0;
		private const int spec_max = 31;
		/// <summary>
		/// Decides whether spec data is loaded and which download list LoadData uses; it falls back
		/// to Compact when the scene setting is not a download setting.
		/// </summary>
		private dmDownloadSetting.Genre genre;
		private dmTipsDataSet.ITwoWayEnumrator<dmTipsData> tips = null;
		private bool tipsLoading = false;
		/// <summary>
		/// Highest progress fraction shown so far, from 0 to 1; only the reset branch of
		/// SetupProgress lowers it.
		/// </summary>
		private float ratio = 0f;
		/// <summary>
		/// Time.time at which Update advances to the next tip.
		/// </summary>
		private float autoslide = 0f;

		private IEnumerator Start()
		{
			Object.Destroy(DebugDownloadFiles);

			// Set before tips exists so Update cannot call OnClickNext on a null enumerator during
			// spec loading.
			tipsLoading = true;
			// Zero current and zero progress take the reset branch, so total 0 causes no division
			// here.
			SetupProgress(0, 0, 0f);
			ScreenShotImage.gameObject.SetActive(false);
			HalfText.text = string.Empty;
			FullText.text = string.Empty;

			TipsWindow.SetActive(false);
			LoadingParts.Open();
			dmBGM.Instance.CrossFade(bgm, null);

			if (dmSceneController.Instance.sceneSettting is dmDownloadSetting setting)
			{
				genre = setting.genre;
			}
			else
			{
				genre = dmDownloadSetting.Genre.Compact;
			}

			if (genre == dmDownloadSetting.Genre.Compact)
			{
				// If spec loading ends in ErrorSequence, that coroutine never finishes, so the
				// rest of Start and the download never run.
				yield return LoadSpec();
			}

			var maxno = dmTipsDataSet.GetTipsMaxNo(dmTipsData.Genre.Download);
			// Random.Range with int arguments excludes maxno, so the starting index is 0 to
			// maxno-1.
			tips = dmTipsDataSet.GetTwoWayEnumrator(dmTipsData.Genre.Download, Random.Range(0, maxno));
			autoslide = Time.time + AutoSlideSecond;
			tipsLoading = false;
			var data = tips.Current;
			if (data != null)
			{
				SetTips(data);
			}
			StartCoroutine(LoadData());
		}

		private void Update()
		{
			if (tipsLoading) { return; }
			// Auto-advances every AutoSlideSecond (5 s) unless a tip load or a button press has
			// pushed the timer back.
			if (Time.time > autoslide)
			{
				OnClickNext();
			}
		}

		/// <summary>
		/// Receives download progress as finished files out of total plus the fraction of the file
		/// in progress. For example, current 2, total 4 and progress 0.5 give 2*0.25 + 0.5*0.25 =
		/// 0.625, a bar about 988.9 units wide and the text 62.5%(2/4).
		/// </summary>
		public void SetupProgress(int current, int total, float progress)
		{
			// Zero files with zero fraction clears the bar and text and resets ratio.
			if (current == 0 && progress == 0f)
			{
				ratio = 0f;
				ProgressBarImage.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 0f);
				ProgressPercentText.text = string.Empty;
				return;
			}

			var once = 1f / total;
			var r = (current * once) + (progress * once);
			if (r > 1f) { r = 1f; }
			// Keeps the bar monotonic, so a smaller or late report never shrinks it.
			if (ratio < r) { ratio = r; }
			ProgressBarImage.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, ProgressBarWidth * ratio);
			ProgressPercentText.text = string.Format("{0:N1}%({1}/{2})", ratio * 100f, current, total);
		}

		/// <summary>
		/// Null clears the panel at once; otherwise the tip loads in a coroutine and tipsLoading
		/// blocks further switches until LoadTips ends.
		/// </summary>
		public void SetTips(dmTipsData data)
		{
			if (data != null)
			{
				tipsLoading = true;
				StartCoroutine(LoadTips(data));
			}
			else
			{
				ScreenShotImage.gameObject.SetActive(false);
				TitleText.text = string.Empty;
				HalfText.text = string.Empty;
				FullText.text = string.Empty;
			}
		}

		/// <summary>
		/// Step counter for spec loading, clamped to spec_max, so extra calls leave it at 31 of 31.
		/// </summary>
		private void SetSpecProgressText()
		{
			if (++spec_index > spec_max)
			{
				spec_index = spec_max;
			}
			SpecDownloadProgressText.text = string.Format("{0}/{1}", spec_index, spec_max);
		}

		/// <summary>
		/// Each load is followed by one counter step, and the LoadParams progress callback adds
		/// steps of its own, which is why the counter is clamped.
		/// </summary>
		private IEnumerator LoadSpec()
		{
			SetSpecProgressText();
			yield return ManifestUtility.LoadHash();
			SetSpecProgressText();

			// A false result marks a fatal error, but loading carries on; the error is checked
			// once at the end.
			yield return dmParams.LoadParams((r) =>
			{
				if (!r)
				{
					dmPlayer.Instance.error = dmPlayer.Error.Fatal;
				}
			}, () =>
			{
				SetSpecProgressText();
			});
			SetSpecProgressText();

			yield return dmTitleCharaData.Load();
			SetSpecProgressText();
            dmLevelupParamData.LoadParams();
            SetSpecProgressText();	
			yield return dmBuffDataSet.Get().Load();
			SetSpecProgressText();
			yield return dmElementDataSet.Get().Load2();
			SetSpecProgressText();
			yield return dmMasterSkillDataSet.Get().Load();
			SetSpecProgressText();
			yield return dmItemDataSet.Get().Load();
			SetSpecProgressText();

			dmQuestDataSet.Get().LoadAsync();   // ムリに先読みしない

			SetSpecProgressText();
			yield return dmCharaSkillLevelupDataSet.Load();
			SetSpecProgressText();
			yield return dmSummonDataSet.Get().Load();
			SetSpecProgressText();
			yield return dmMissionDataSet.Get().Load();
			SetSpecProgressText();
			yield return dmVoiceScriptDataSet.Get().Load();
			SetSpecProgressText();
			yield return dmTipsDataSet.Load();
			SetSpecProgressText();
			yield return dmSpecialEventDataSet.Load();
			SetSpecProgressText();
			yield return dmPowerupBonusDataSet.Get().Load();
			SetSpecProgressText();
			yield return Tutorial.dmTutorialManager.Instance.Load();
			SetSpecProgressText();
			// This is set even on error; the branch below then clears the spec through the player.
			dmPlayer.Instance.loadspec = true;

			// Any error recorded during the loads above ends in ErrorSequence, which does not
			// return.
			if (dmPlayer.Instance.error != dmPlayer.Error.None)
			{
				yield return dmPlayer.Instance.ClearSpec();
				yield return ErrorSequence();
			}
		}

		/// <summary>
		/// Deletes every cached file except the three named ones, and every subdirectory together
		/// with its contents.
		/// </summary>
		private void ClearSpec()
		{
			foreach (var f in Directory.GetFiles(dmParams.CachePath))
			{
				var name = Path.GetFileName(f);
				if (name == "pg.dat" || name == "tp.dat" || name == "tutorial_windows.json") { continue; }
				File.Delete(f);
			}
			foreach (var d in Directory.GetDirectories(dmParams.CachePath))
			{
				Directory.Delete(d, true);
			}
		}
		/// <summary>
		/// Chooses the file list by genre and downloads it if it is non-empty. It then either
		/// enters the main menu (Compact) or returns to the previous scene after a completion
		/// dialog.
		/// </summary>
		private IEnumerator LoadData()
		{
			switch (genre)
			{
			case dmDownloadSetting.Genre.Compact:
				yield return ManifestUtility.LoadFileToOnlyCriticalData();
				break;
			case dmDownloadSetting.Genre.Scene:
				yield return ManifestUtility.LoadFileToOnlySceneData();
				break;
			case dmDownloadSetting.Genre.Full:
				yield return ManifestUtility.ListupDownloadFiles();
				break;
			default:
				break;
			}

			// The tips window replaces the loading indicator only when there is something to
			// download.
			if (ManifestUtility.total > 0)
			{
				LoadingParts.Close();
				TipsWindow.SetActive(true);
				yield return ManifestUtility.LoadFile(this, SetupProgress);
				if (dmPlayer.Instance.error != dmPlayer.Error.None)
				{
					yield return ErrorSequence();
				}
			}

			if (genre == dmDownloadSetting.Genre.Compact)
			{
				// When SaveResourceVersion returns true, sign-in is called again before the main
				// menu loads.
				if (dmPlayer.Instance.SaveResourceVersion())
				{
					yield return Api.CallApi.Call(new Api.Auth.Signin());
				}
				var setting = new dmMainMenuSetting();
				setting.isFromTitle = true;
				dmSceneController.Instance.LoadScene(setting);
			}
			else
			{
				var dialog = dmConfirmDialog.Create("一括ダウンロードが終了しました", "閉じる", false, false);
				while (!dialog.closed) { yield return null; }
				dmSceneController.Instance.LoadPreviousScene();
			}
		}

		/// <summary>
		/// The 0.4 s wait before the load and the 0.5 s after it give the animation time; only then
		/// is the auto-slide timer restarted and switching allowed again.
		/// </summary>
		private IEnumerator LoadTips(dmTipsData data)
		{
			yield return new WaitForSeconds(0.4f);
			yield return data.LoadData((texture) =>
			{
				// With a screenshot the body goes to the half-width text; without one it uses the
				// full-width text and the image is hidden.
				if (texture != null)
				{
					ScreenShotImage.gameObject.SetActive(true);
					// The sprite covers the whole texture, with its pivot at the bottom-left
					// corner.
					ScreenShotImage.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
					TitleText.text = data.title;
					HalfText.text = data.body;
					FullText.text = string.Empty;
				}
				else
				{
					ScreenShotImage.gameObject.SetActive(false);
					TitleText.text = data.title;
					HalfText.text = string.Empty;
					FullText.text = data.body;
				}
				TipsAnimator.SetTrigger("open");
			});

			yield return new WaitForSeconds(0.5f);

			autoslide = Time.time + AutoSlideSecond;
			tipsLoading = false;
		}

		/// <summary>
		/// Shows the error message and then a return notice, loads the title scene with a fatal
		/// status, then yields forever so the calling coroutine never resumes.
		/// </summary>
		private IEnumerator ErrorSequence()
		{
			var message = "致命的なエラーが発生しました\n[" + dmPlayer.Instance.errorMessage + "]";
			// A network error replaces the generic message that embeds errorMessage.
			if (dmPlayer.Instance.error == dmPlayer.Error.Network)
			{
				message = "通信エラーが発生しました。\n通信環境の良いところでプレイしてください。";
			}
			var dialog = dmConfirmDialog.Create(message, "閉じる", false, true);
			while (!dialog.closed) { yield return null; }

			dialog = dmConfirmDialog.Create("タイトルに戻ります。", "閉じる", false, true);
			while (!dialog.closed) { yield return null; }
			dmSceneController.Instance.LoadScene(new dmTitleSetting(Api.Status.Fatal));
			while (true) { yield return null; }
		}

		/// <summary>
		/// Steps forward, wrapping through Reset when the enumerator runs out; ignored while a tip
		/// is still loading.
		/// </summary>
		public void OnClickNext()
		{
			if (tipsLoading) { return; }
			autoslide = Time.time + AutoSlideSecond;

			dmTipsData data = null;

			if (tips.MoveNext()) { data = tips.Current; } // 次へ
			else
			{
				tips.Reset(); // ループ
				data = tips.Current;
			}

			if (data != null)
			{
				SetTips(data);
				dmSe.Instance.PlayView();
				TipsAnimator.SetTrigger("left");
			}
		}

		/// <summary>
		/// Mirrors OnClickNext but steps backward and fires the right-side animation trigger.
		/// </summary>
		public void OnClickPrev()
		{
			if (tipsLoading) { return; }
			autoslide = Time.time + AutoSlideSecond;

			dmTipsData data = null;

			if (tips.MovePrev()) { data = tips.Current; } // 前へ
			else
			{
				tips.Reset(); // ループ
				data = tips.Current;
			}

			if (data != null)
			{
				SetTips(data);
				dmSe.Instance.PlayView();
				TipsAnimator.SetTrigger("right");
			}
		}

		private const float AutoSlideSecond = 5f;
		private TextMeshProUGUI[] debugFileText = null;

		/// <summary>
		/// Writes a path into the debug text at index; it does nothing while debugFileText is null
		/// or the index is out of range.
		/// </summary>
		private void SetDownloadFile(int index, string path)
		{
			if (debugFileText == null) { return; } // デバッグ用
			if (index < 0 || index >= debugFileText.Length) { return; } // デバッグ用
			debugFileText[index].text = path;
		}
	}
}
