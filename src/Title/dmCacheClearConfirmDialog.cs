/*
 * A two-button confirmation dialog that reports the choice through a callback, then removes
 * itself. Create instantiates the prefab under the parent and stores the callback; Start wires the
 * buttons, which pass true for apply or false for cancel before closing.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Title
{
	public class dmCacheClearConfirmDialog : MonoBehaviour
	{
		#region UI Settings
		public Button ApplyButton;
		public Button CancelButton;
		#endregion

		//! 選択結果の通知先
		System.Action<bool> call_;

		//! 生成 
		public static dmCacheClearConfirmDialog Create( dmCacheClearConfirmDialog prefab, RectTransform parent, System.Action<bool> call )
		{
			dmCacheClearConfirmDialog inst = Instantiate( prefab, parent );
			inst.call_ = call;
			return inst;
		}

		//! 初期化
		private void Start()
		{
			ApplyButton.onClick.AddListener( OnClickApply );
			CancelButton.onClick.AddListener( OnClickCancel );
		}

		//! OKボタン実行
		private void OnClickApply()
		{
			// With no callback stored, the dialog still closes.
			if ( call_ != null ) call_.Invoke( true );
			Close();
		}

		//! キャンセルボタン実行
		private void OnClickCancel()
		{
			if ( call_ != null ) call_.Invoke( false );
			Close();
		}

		//! 破棄
		private void Close()
		{
			var anim = GetComponent<Animator>();
			if ( anim != null )
			{
				anim.SetTrigger( "window_close" );
				// The 0.4 second delay gives the window_close animation time to play before
				// removal.
				Destroy( gameObject, 0.4f );
			}
			else
			{
				Destroy( gameObject );
			}
		}
	}
}
