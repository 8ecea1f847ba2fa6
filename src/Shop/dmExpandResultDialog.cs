/*
 * Shows the outcome of an expand request. On success, it pushes the returned expand data back to
 * the ShopController and shows the before count next to the API's new count. On failure, it hides
 * the success part and shows the API's message.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Shop
{
	//------------------------------------------------------------------------
	/*! @brief エキスパンド結果ダイアログ
	 */
	public class dmExpandResultDialog : MonoBehaviour
	{
		public GameObject			SuccessObject;
		public TextMeshProUGUI		BeforeExpandText;
		public TextMeshProUGUI		AfterExpandText;
		public TextMeshProUGUI		FailureText;
		public Button				CloseButton;

		void Start()
		{
			CloseButton.onClick.AddListener(OnClick);
		}

		public void Setup(Api.My.ExpandUpdate api, int before)
		{
			//	成功の場合
			if (api.result == Api.Result.Success) {
				//	拡張数を再計算した結果
				dmShopController controller = GameObject.Find("ShopController").GetComponent<dmShopController>();
				// Updating the controller lets expand dialogs opened later read the new slot
				// counts.
				controller.OnChangeExpandData(api.expand);

				//	表示反映
				BeforeExpandText.text = before.ToString();
				AfterExpandText.text = api.targetExpandCount.ToString();
			} else {
				SuccessObject.SetActive(false);
				FailureText.text = api.resultMessage;
			}
		}

		void OnClick()
		{
			Close();
		}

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
	}
}
