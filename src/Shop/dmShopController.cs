/*
 * Runs the shop scene. It holds the expand data that the expand dialogs read and that the result
 * dialog writes back, and it gates the special event button. Start turns the event button off and
 * requests the open event list, then waits for the expand data. Finally it plays the shop
 * character's voice script, drawing frames into CharaImage, then restores the static sprite.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Api.Special;

namespace Shop
{
	//------------------------------------------------------------------------
	/*! @brief ショップコントローラ
	 */
	[RequireComponent(typeof(AudioSource))]
	public class dmShopController : MonoBehaviour
	{
		public Image			CharaImage;
		public Sprite			CharaSprite;

		public Button			EventButton;
		public Image			EventIconImage;
		public Image			EventTextImage;
		public Sprite			EventOnSprite;
		public Sprite			EventOffSrpte;
		public Sprite			EventOnTextSprite;
		public Sprite			EventOffTextSprite;

		//	拡張表示用データ
		dmPlayerExpandData		expandData_;
		//------------------------------------------------------------------------
		//	コールバック
		//------------------------------------------------------------------------
		IEnumerator Start()
		{
			EventButton.interactable = false;
			EventIconImage.sprite = EventOffSrpte;
			EventTextImage.sprite = EventOffTextSprite;

			Api.Special.OpenList specialApi = new Api.Special.OpenList();
			// This call is not yielded on; the button is only enabled from its callback, and only
			// when the player has open events.
			Api.CallApi.Call(this, specialApi, (Api.Special.OpenList openApi, Api.Status status) => {

					if (dmPlayer.Instance.openEventCount > 0) {
						EventButton.interactable = true;
						EventIconImage.sprite = EventOnSprite;
						EventTextImage.sprite = EventOnTextSprite;
					}
				});


			Api.My.Expand api = new Api.My.Expand();
			// expandData_ stays null until this callback runs; the expand dialogs read it through
			// expandData.
			yield return Api.CallApi.Call(api, (Api.My.Expand api_, Api.Status status)=> {
					expandData_ = api_.expand;
				});

			AudioSource audioSource = GetComponent<AudioSource>();
			audioSource.volume = dmVoice.volume;

			dmVoiceScriptData voicescript = dmVoiceScriptDataSet.Instance.Find(
				"D0000_Anri_0", 
				dmBundleManager.ANRI_SHOP_VOICESCRIPT_SITUATION);
			// When no matching voice script is found, the character image is left as it is.
			if (voicescript != null) {
				yield return voicescript.Load();
				yield return voicescript.Play(DrawTexture, audioSource);
				yield return new WaitForSeconds(1.0f);
				// After playback and a one-second pause, the static CharaSprite replaces the last
				// drawn frame.
				CharaImage.sprite = CharaSprite;
			}
		}

		void DrawTexture(Texture2D texture)
		{
			// Builds a sprite covering the whole texture, with its pivot at the bottom-left
			// corner.
			CharaImage.sprite = Sprite.Create(texture, 
				new Rect(0.0f, 0.0f, texture.width, texture.height), Vector2.zero);
		}

		//------------------------------------------------------------------------
		/*! @brief エキスパンドデータ変更
		 */
		public void OnChangeExpandData(dmPlayerExpandData expandData)
		{
			expandData_ = expandData;
		}

		//------------------------------------------------------------------------
		public void OnClickSpecialEvent()
		{
			// Moves to the first event that is opening and has a spec; if none qualifies, it
			// reports that the event has ended and turns the button off.
			if (dmPlayer.Instance.openEventCount <= 0) return;

			if (dmPlayer.Instance.openEventCount == 1) {
				//	1個しかない場合
				foreach (dmSpecialOpenData data in dmPlayer.Instance.openEvents) {
					if (data.isOpening == false) continue;
					if (data.spec == null) continue;
					data.MoveToSpecialEventScene(data.specialId, data.specialModel);

					return;
				}
			} else {
				//	複数ある場合
				foreach (dmSpecialOpenData data in dmPlayer.Instance.openEvents) {
					if (data.isOpening == false) continue;
					if (data.spec == null) continue;
					data.MoveToSpecialEventScene(data.specialId, data.specialModel);

					return;
				}
			}

			dmConfirmDialog.Create("イベントは終了しました", "閉じる", false, true);
			EventButton.interactable = false;
			EventIconImage.sprite = EventOffSrpte;
			EventTextImage.sprite = EventOffTextSprite;

		}

		//------------------------------------------------------------------------
		/*! @brief エキスパンドデータ
		 */
		public dmPlayerExpandData expandData
		{
			get
			{
				return expandData_;
			}
		}
	}
}
