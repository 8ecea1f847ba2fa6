/*
 * Result window for a stone purchase whose only behaviour is closing. Setup stores the purchase
 * dialog and item. Update waits until both exist, then runs the empty Initialize once. The close
 * button notifies the dialog and then removes this window.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Shop
{
	//------------------------------------------------------------------------
	/*! @brief 魔石の購入結果ダイアログスクリプト
	 */
	public class dmBuyStoneResultDialog : MonoBehaviour
	{
		public Button CloseButton;

		dmBuyStoneDialog	dialog = null;
		dmBuyStoneItem		item = null;
		bool				initialize = false;

		//------------------------------------------------------------------------
		public void Setup(dmBuyStoneDialog dialog, dmBuyStoneItem item)
		{
			this.dialog = dialog;
			this.item = item;

			//	初期化フラグを更新
			initialize = false;

		}

		//------------------------------------------------------------------------
		void Start()
		{
			//------------------------------------------------
			//	ボタンイベント追加
			//------------------------------------------------
			CloseButton.onClick.AddListener(OnClick);
		}

		//------------------------------------------------------------------------
		void Update()
		{
			if (initialize == false) {
				if (dialog != null && item != null) {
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
		}

		//------------------------------------------------------------------------
		//	イベント
		//------------------------------------------------------------------------
		//------------------------------------------------------------------------
		/*! @brief ボタンクリック
		 */
		void OnClick()
		{
			// The dialog is only notified if one was set, so closing still works when Setup was
			// never called.
			if (dialog != null) {
				dialog.OnClickResultDone();
			}
			Close();
		}

		//------------------------------------------------------------------------
		void Close()
		{
			// With an Animator, the close animation is triggered and the object is destroyed 0.3
			// seconds later so the animation can play; without one, the object is removed at once.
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
