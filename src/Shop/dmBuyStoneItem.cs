/*
 * Shows one stone offer as a clickable button and passes clicks to its owning dialog. Setup stores
 * the dialog and offer and clears the ready flag. Update then polls each frame until both are
 * present, fills the texts and starts the icon load once. A click hands this component to the
 * dialog, which can read the offer back through item.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Api;
using Api.Buy;

namespace Shop
{
	//------------------------------------------------------------------------
	/*! @brief 魔石の購入アイテムスクリプト
	 */
	public class dmBuyStoneItem : MonoBehaviour
	{
		public Image		IconImage;
		public TextMeshProUGUI		TitleText;
		public TextMeshProUGUI		ExplainText;
		public TextMeshProUGUI		StoneText;
		public TextMeshProUGUI		FeeText;

		dmBuyStoneDialog	dialog_ = null;
		dmBuyItem			item_ = null;
		bool				initialize_ = false;

		//------------------------------------------------------------------------
		public dmBuyItem item { get { return item_; } }
		//------------------------------------------------------------------------
		public void Setup(dmBuyStoneDialog dialog, dmBuyItem item)
		{
			// The ready flag is cleared below, so a later Setup call with a new offer makes Update
			// draw it again on the next frame.
			dialog_ = dialog;
			item_ = item;

			//	初期化フラグを更新
			initialize_ = false;

		}

		//------------------------------------------------------------------------
		void Start()
		{
			//------------------------------------------------
			//	ボタンイベント追加
			//------------------------------------------------
			GetComponent<Button>().onClick.AddListener(OnClick);
		}

		//------------------------------------------------------------------------
		void Update()
		{
			if (initialize_ == false) {
				if (dialog_ != null && item_ != null) {
					//	情報が取得できた
					Initialize();
				}
			}
		}

		//------------------------------------------------------------------------
		/*! @brief 初期化処理
		 */
		void Initialize()
		{
			// TitleText is optional and is skipped when unassigned, but the other three texts must
			// be assigned.
			if (TitleText) {
				TitleText.text = item_.title;
			}
			ExplainText.text = item_.explain;
			StoneText.text = item_.stone.ToString();
			FeeText.text = item_.feeString;

			// The icon is only loaded when a non-empty path exists; otherwise IconImage keeps the
			// sprite it already has.
			if (item_.icon != null && item_.icon.path != null && item_.icon.path != string.Empty) {
				StartCoroutine(item_.icon.LoadImage(IconImage));
			}
			initialize_ = true;
		}

		//------------------------------------------------------------------------
		//	イベント
		//------------------------------------------------------------------------
		//------------------------------------------------------------------------
		/*! @brief ボタンクリック
		 */
		void OnClick()
		{
			dialog_.OnClickItem(this);
		}

	}
}
