/*
 * Lets the player choose how many expand exchanges to buy for one target (mode) and passes the
 * choice to a confirmation dialog. Start finds the ShopController to read the current expand data,
 * hooks up the slider and buttons, and sets the slider range from maxExpandCount. Every change to
 * exchangeCount then goes through UpdateData, which syncs the slider, texts and button states. The
 * derived properties turn exchangeCount into slots and stones at 5 slots and 10 stones per
 * exchange, capped by stones owned and by dmParams.MaxExpandSize. Apply hands mode, data and count
 * to a new dmExpandConfirmDialog and closes.
 */
using UnityEngine;
using Target = Api.My.ExpandUpdate.Target;
using TMPro;
using UnityEngine.UI;

namespace Shop
{
	//------------------------------------------------------------------------
	/*! @brief エキスパンドデータダイアログ
	 */
	public class dmExpandDialog : MonoBehaviour
	{
		/// <summary>
		/// Pair of sprites that UpdateData swaps to show a button as enabled or disabled.
		/// </summary>
		[System.Serializable]
		public struct ButtonSpriteTable
		{
			public Sprite onSprite;
			public Sprite offSprite;
		}

		//	ポップアップモード(どれを拡張するタイプかの遷移元情報)
		public Target					mode;

		//	魔石の数
		public TextMeshProUGUI			stoneNumberText;

		//	スライダー
		public Slider					slider;

		//	増減ボタン
		public Button					incButton;
		public Button					decButton;

		//	使用魔石数
		public TextMeshProUGUI			useNumberText;

		//	拡張数
		public TextMeshProUGUI			beforeExpandText;
		public TextMeshProUGUI			afterExpandText;

		//	適用・キャンセルボタン
		public Button					applyButton;
		public Button					cancelButton;

		public ButtonSpriteTable		incButtonSprite;
		public ButtonSpriteTable		decButtonSprite;
		public ButtonSpriteTable		applyButtonSprite;

		//	確認ダイアログ
		public dmExpandConfirmDialog	ConfirmPrefab;

		/// <summary>
		/// Filled in Start from the three buttons; UpdateData uses them, so it can only run after
		/// Start has cached them.
		/// </summary>
		Image							incButtonImage;
		Image							decButtonImage;
		Image							applyButtonImage;

		//	現在の交換数
		int			exchangeCount = 0;

		/// <summary>
		/// Recomputed on every UpdateData call; the increment and decrement handlers check these as
		/// well as the buttons' interactable state.
		/// </summary>
		bool		canIncrement = false;
		bool		canDecrement = false;
		bool		canApply = false;

		//	ショップコントローラ
		dmShopController			controller_;

		dmPlayerExpandData		expandData_;
		//------------------------------------------------------------------------
		//	コールバック
		//------------------------------------------------------------------------
		void Start()
		{
			// Needs a GameObject named ShopController; expandData_ is read once here, so the
			// before count reflects the data the controller held when this dialog started.
			controller_ = GameObject.Find("ShopController").GetComponent<dmShopController>();
			expandData_ = controller_.expandData;

			slider.onValueChanged.AddListener(OnChangeSlider);
			incButton.onClick.AddListener(OnClickIncrement);
			decButton.onClick.AddListener(OnClickDecrement);
			applyButton.onClick.AddListener(OnClickApply);
			cancelButton.onClick.AddListener(OnClickCancel);

			incButtonImage = incButton.GetComponent<Image>();
			decButtonImage = decButton.GetComponent<Image>();
			applyButtonImage = applyButton.GetComponent<Image>();

			stoneNumberText.text = dmPlayer.Instance.point.stone.ToString("#,0") + "個";

			slider.minValue = 0;
			// The slider range runs from 0 to the largest affordable count, set once here from
			// stones owned and free slots.
			slider.maxValue = maxExpandCount;

			UpdateData();
		}

		//------------------------------------------------------------------------
		/*! @brief データ+UI更新更新
		 */
		void UpdateData()
		{
			// Setting value fires onValueChanged when it differs, which re-enters through
			// OnChangeSlider; that second pass gets the same exchangeCount and sets an equal
			// value, so the event stops after one repeat.
			slider.value = exchangeCount;

			beforeExpandText.text = beforeExpandCount.ToString();
			afterExpandText.text = afterExpandCount.ToString();
			useNumberText.text = nowUseStone.ToString();

			// Apply needs at least one exchange, and increment stops once maxExpandCount is
			// reached.
			canDecrement = exchangeCount > 0;
			canIncrement = exchangeCount < maxExpandCount;
			canApply = exchangeCount > 0;

			incButton.interactable = canIncrement;
			decButton.interactable = canDecrement;
			applyButton.interactable = canApply;

			incButtonImage.sprite = (canIncrement == false) ? incButtonSprite.offSprite : incButtonSprite.onSprite;
			decButtonImage.sprite = (canDecrement == false) ? decButtonSprite.offSprite : decButtonSprite.onSprite;
			applyButtonImage.sprite = (canApply == false) ? applyButtonSprite.offSprite : applyButtonSprite.onSprite;
}

		//------------------------------------------------------------------------
		/*! @brief 拡張前拡張数
		 */
		public int beforeExpandCount
		{
			get
			{
				switch (mode) {
					case Target.Daemon:
					{
						return expandData_.daemon;
					}
					case Target.Monster:
					{
						return expandData_.monster;
					}
					case Target.Gimmick:
					{
						return expandData_.gimmick;
					}
				}
				// Any other mode counts as 0 slots before expanding.
				return 0;
			}
		}

		//------------------------------------------------------------------------
		/*! @brief 拡張する拡張数
		 */
		public int nowExpandCount
		{
			get
			{
				return exchangeCount * 5;
			}
		}

		//------------------------------------------------------------------------
		/*! @brief 拡張後拡張数
		 */
		public int afterExpandCount
		{
			get
			{
				return beforeExpandCount + nowExpandCount;
			}
		}

		//------------------------------------------------------------------------
		/*! @brief 使用魔石
		 */
		public int nowUseStone
		{
			get
			{
				return exchangeCount * 10;
			}
		}

		//------------------------------------------------------------------------
		/*! @brief 拡張出来る残りの枠数
		 */
		public int canExpandNumber
		{
			get
			{
				// If MaxExpandSize were 50 and 38 slots were in use, 12 slots would remain.
				return dmParams.MaxExpandSize - beforeExpandCount;
			}
		}

		//------------------------------------------------------------------------
		/*! @brief 拡張しても良いかどうかのプロパティ
		 */
		public bool canExpand
		{
			get
			{
				// Needs at least one full exchange: 10 stones and room for 5 more slots.
				if (dmPlayer.Instance.point.stone < 10) return false;
				if (beforeExpandCount + 5 > dmParams.MaxExpandSize) return false;
				return true;
			}
		}

		//------------------------------------------------------------------------
		/*! @brief 最大拡張回数取得プロパティ
		 */
		public int maxExpandCount
		{
			get
			{
				// Integer division drops partial exchanges: 35 stones give 3 and 12 free slots
				// give 2, so the maximum is 2.
				int stoneCount = dmPlayer.Instance.point.stone / 10;

				//	あと5枠空いているのか?
				int expandCount = canExpandNumber / 5;

				return Mathf.Min(stoneCount, expandCount);
			}
		}

		//------------------------------------------------------------------------
		/*! @brief 最大拡張回数で使用される魔石の値
		 */
		public int maxUseStone
		{
			get
			{
				return maxExpandCount * 10;
			}
		}

		//------------------------------------------------------------------------
		public void Close()
		{
			Animator animator = GetComponent<Animator>();
			if (animator != null) {
				animator.SetTrigger("window_close");
				GameObject.Destroy(gameObject, 0.3f);
			} else {
				GameObject.Destroy(gameObject);
			}
		}

		//------------------------------------------------------------------------
		//	イベント
		//------------------------------------------------------------------------
		//------------------------------------------------------------------------
		/*! @brief スライダ値変更
		 */
		public void OnChangeSlider(float value)
		{
			// The slider's float value is truncated toward zero to get an exchange count.
			exchangeCount = (int)value;
			UpdateData();
		}

		//------------------------------------------------------------------------
		/*! @brief 増加ボタンクリック
		 */
		public void OnClickIncrement()
		{
			// The guard repeats the interactable check, so a direct call cannot step past 0 or
			// maxExpandCount.
			if (canIncrement == false)	return;

			exchangeCount++;
			UpdateData();
		}

		//------------------------------------------------------------------------
		/*! @brief 減少ボタンクリック
		 */
		public void OnClickDecrement()
		{
			if (canDecrement == false) return;

			exchangeCount--;
			UpdateData();
		}

		//------------------------------------------------------------------------
		/*! @brief 適用ボタンクリック
		 */
		public void OnClickApply()
		{
			RectTransform canvas = GameObject.Find("Canvas").GetComponent<RectTransform>();
			dmExpandConfirmDialog dialog = Instantiate(ConfirmPrefab, canvas);
			// Only the count is passed; the confirm dialog works out the stone and slot figures
			// itself from the player and expandData_.
			dialog.Setup(mode, expandData_, exchangeCount);

			Close();
		}

		//------------------------------------------------------------------------
		/*! @brief いいえボタンクリック
		 */
		public void OnClickCancel()
		{
			Close();
		}
	}
}
