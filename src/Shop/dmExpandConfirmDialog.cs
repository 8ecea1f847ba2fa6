/*
 * Confirms an expand purchase before it is sent. Setup reads the player's current stone count and
 * the chosen target's expand count, then shows before and after values for the given number of
 * exchanges. Apply disables both buttons and puts a loading overlay on the scene's Canvas. It then
 * calls the ExpandUpdate API, opens the result dialog with the response and the before count, and
 * closes itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Target = Api.My.ExpandUpdate.Target;
using TMPro;
using UnityEngine.UI;

namespace Shop
{
	//------------------------------------------------------------------------
	/*! @brief エキスパンド確認ダイアログ
	 */
	public class dmExpandConfirmDialog : MonoBehaviour
	{
		public TextMeshProUGUI		BeforeStoneText;
		public TextMeshProUGUI		AfterStoneText;
		public TextMeshProUGUI		BeforeExpandText;
		public TextMeshProUGUI		AfterExpandText;
		public Button				ApplyButton;
		public Button				CancelButton;
		public Sprite				NgButtonSprite;

		public dmExpandResultDialog	ResultPrefab;
		public dmLoadingParts		LoadingPrefab;

		Target				mode_;
		dmPlayerExpandData	expandData_;
		int					before_;
		int					exchange_;
		bool				interactive_ = true;
		//------------------------------------------------------------------------
		/*! @brief セットアップ
		 */
		public void Setup(Target mode, dmPlayerExpandData expandData, int exchange)
		{
			mode_ = mode;
			expandData_ = expandData;
			exchange_ = exchange;
			//	現在の魔石数
			int nowStone = dmPlayer.Instance.point.stone;
			// Each exchange costs 10 stones: with 100 stones and exchange 3, the window shows 100
			// before and 70 after.
			int afterStone = nowStone - (10 * exchange);
			//	現在のエキスパンド数
			int nowExpand = 0;
			int afterExpand = 0;
			switch (mode) {
				case Target.Daemon:
				{
					nowExpand = expandData.daemon;
				}
				break;
				case Target.Monster:
				{
					nowExpand = expandData.monster;
				}
				break;
				case Target.Gimmick:
				{
					nowExpand = expandData.gimmick;
				}
				break;
			}
			// Each exchange adds 5 slots: with 20 slots and exchange 3, the window shows 35 after;
			// a mode not matched above starts from 0.
			afterExpand = nowExpand + (5 * exchange);

			// Kept so the result dialog can show the count from before the request.
			before_ = nowExpand;

			//	表示に反映
			BeforeStoneText.text = nowStone.ToString();
			AfterStoneText.text = afterStone.ToString();
			BeforeExpandText.text = nowExpand.ToString();
			AfterExpandText.text = afterExpand.ToString();
		}

		void Start()
		{
			ApplyButton.onClick.AddListener(OnClickApply);
			CancelButton.onClick.AddListener(OnClickCancel);
		}

		IEnumerator ExpandRoutine()
		{
			ApplyButton.GetComponent<Image>().sprite = NgButtonSprite;
			ApplyButton.interactable = false;
			CancelButton.GetComponent<Image>().sprite = NgButtonSprite;
			CancelButton.interactable = false;

			// Needs a GameObject named Canvas; the overlay and result dialog are parented there
			// rather than to this dialog, so they outlive the Close below.
			RectTransform canvas = GameObject.Find("Canvas").GetComponent<RectTransform>();

			dmLoadingParts loading = Instantiate(LoadingPrefab, canvas);
			loading.Open();

			Api.My.ExpandUpdate api = new Api.My.ExpandUpdate(mode_, exchange_);
			// The coroutine resumes only after the API call finishes; the result dialog then reads
			// whatever outcome the api object holds.
			yield return Api.CallApi.Call(api);

			dmExpandResultDialog result = Instantiate(ResultPrefab, canvas);
			result.Setup(api, before_);

			Close();

			//	ロードを閉じる
			loading.Close();
			GameObject.Destroy(loading.gameObject, 0.4f);
		}

		//------------------------------------------------------------------------
		//	イベント
		//------------------------------------------------------------------------
		//------------------------------------------------------------------------
		/*! @brief 適用ボタンクリック
		 */
		void OnClickApply()
		{
			if (interactive_ == false) {
				return;
			}
			// The flag is cleared before the coroutine starts, so further Apply clicks and Cancel
			// are ignored from here on.
			interactive_ = false;

			StartCoroutine(ExpandRoutine());
		}

		//------------------------------------------------------------------------
		/*! @brief いいえボタンクリック
		 */
		void OnClickCancel()
		{
			if (interactive_ == false) {
				return;
			}
			Close();
		}

		//------------------------------------------------------------------------
		void Close()
		{
			Animator animator = GetComponent<Animator>();
			if (animator != null) {
				animator.SetTrigger("window_close");
				GameObject.Destroy(gameObject, 0.3f);
			} else {
				GameObject.Destroy(gameObject);
			}
		}
	}
}
