/*
 * Confirms one stone purchase for a shop item. Setup gives it the owning dialog and the item;
 * Apply or Cancel hands that item back to the dialog, then closes this window.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Shop
{
	//宝石購入確認
	public class dmBuyStoneConfirmDialog : MonoBehaviour
	{
		public Button ApplyButton;
		public Button CancelButton;

		private dmBuyStoneDialog dialog;
		private dmBuyStoneItem item;

		/// <summary>
		/// Set once Update sees both Setup values as non-null. Initialize does nothing else.
		/// </summary>
		private bool initialize = false;

		public void Setup(dmBuyStoneDialog dialog, dmBuyStoneItem item)
		{
			this.dialog = dialog;
			this.item = item;
		}

		private void Start()
		{
			ApplyButton.onClick.AddListener(OnClickApply);
			CancelButton.onClick.AddListener(OnClickCancel);
		}

		private void Update()
		{
			if(!this.initialize)
			{
				if(this.dialog != null && this.item != null)
				{
					this.Initialize();
				}
			}
		}

		private void Initialize()
		{
			this.initialize = true;
		}

		private void OnClickApply()
		{
			this.dialog.OnClickConfirmApply(this.item);
			Close();
		}
		private void OnClickCancel()
		{
			this.dialog.OnClickConfirmCancel(this.item);
			Close();
		}

		private void Close()
		{
			// Close is shared by Apply and Cancel. With an Animator it plays "window_close" and
			// destroys after 0.3 s so the animation can finish; without one it destroys at once.
			var animator = GetComponent<Animator>();
			if(animator != null)
			{
				animator.SetTrigger("window_close");
				GameObject.Destroy(gameObject, 0.3f);
			}
			else
			{
				GameObject.Destroy(gameObject);
			}
		}
	}
}
