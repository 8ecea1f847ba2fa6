using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

/// <summary>
/// 汎用固定文章ダイアログ.
/// </summary>
public class dmFixTextDialog : MonoBehaviour
{
	/// <summary>
	/// ダイアログの結果.
	/// </summary>
	public enum Result
	{
		Ok,
		Ng,
		Cancel,
		Close = Ok,	// 確認ダイアログ(レビュー等)で先へ進むボタン
	}

	/// <summary>
	/// OKボタン.
	/// </summary>
	public Button	OkButton;

	/// <summary>
	/// NGボタン.
	/// </summary>
	public Button	NgButton;

	/// <summary>
	/// キャンセルボタン.
	/// </summary>
	public Button	CancelButton;

	/// <summary>
	/// コールバック.
	/// </summary>
	private System.Action<Result>	call_;

	/// <summary>
	/// ダイアログの処理結果.
	/// </summary>
	private Result	result_;

	/// <summary>
	/// 動作完了.
	/// </summary>
	private bool	done_;
	
	/// <summary>
	/// 終了時に自動的にウインドウを閉じるかどうか.
	/// </summary>
	private bool	autoclose_;

	/// <summary>
	/// ダイアログの処理結果.
	/// </summary>
	public Result result { get { return result_; } }

	/// <summary>
	/// 処理終了かどうか.
	/// </summary>
	public bool done { get { return done_; } }

	/// <summary>
	/// 終了時に自動的にウインドウを閉じるかどうか.
	/// </summary>
	public bool autoclose { get { return autoclose_; } set { autoclose_ = value; } }

	/// <summary>
	/// ダイアログを開く.
	/// </summary>
	/// <param name="prefab">ダイアログのprefab.</param>
	/// <param name="parent">ダイアログの親(nullならCanvas).</param>
	/// <param name="call">終了時に呼ばれたるコールバック.</param>
	/// <returns>作成したダイアログ.</returns>
	public static dmFixTextDialog Create(dmFixTextDialog prefab, RectTransform parent = null, System.Action<Result> call = null, bool autoclose = false)
	{
		// 親が指定されなかったらCanvasを探して親にする
		if(parent == null){
			// With no parent given, the object named "Canvas" must exist.
			parent = GameObject.Find("Canvas").GetComponent<RectTransform>();
		}
		dmFixTextDialog dialog = Instantiate<dmFixTextDialog>(prefab, parent);
		dialog.Setup(call, autoclose);
		return dialog;
	}

	/// <summary>
	/// セットアップ.
	/// </summary>
	/// <param name="call">終了時に呼ばれたるコールバック.</param>
	private void Setup(System.Action<Result> call, bool autoclose)
	{
		call_ = call;
		autoclose_ = autoclose;
	}

	/// <summary>
	/// 初期化処理兼ボタン登録.
	/// </summary>
	private void Start()
	{
		if(OkButton != null){
			OkButton.onClick.AddListener(()=>Done(Result.Ok));
		}
		if(NgButton != null){
			NgButton.onClick.AddListener(()=>Done(Result.Ng));
		}
		if(CancelButton != null){
			CancelButton.onClick.AddListener(()=>Done(Result.Cancel));
		}
	}

	/// <summary>
	/// 処理終了.
	/// </summary>
	/// <param name="res">処理結果.</param>
	private void Done(Result res)
	{
		result_		= res;
		done_		= true;
		// The callback runs before any closing, and a null callback is skipped.
		if(call_ != null)	call_(res);
		// Autoclose is off by default; the caller then closes the dialog through Close and can
		// read result and done.
		if(autoclose){
			Close();
		}
	}

	/// <summary>
	/// ダイアログを閉じる.
	/// </summary>
	public void Close()
	{
		Animator	anim = GetComponent<Animator>();
		if(anim != null){
			anim.SetTrigger("window_close");
			// Destruction waits 0.4 s when an Animator is present so the close animation can play.
			Destroy(gameObject, 0.4f);
		}else{
			Destroy(gameObject);
		}
	}
}
