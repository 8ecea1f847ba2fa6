using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace MyRoom
{
	/// <summary>
	/// 魔王姫ミッションの獲得ダイアログ.
	/// </summary>
	[RequireComponent(typeof(Animator))]
	public class dmMissionObtainDialog : MonoBehaviour
	{
		/// <summary>
		/// 報酬を表すテキスト.
		/// </summary>
		public TextMeshProUGUI	PresentText;

		/// <summary>
		/// クローズボタン.
		/// </summary>
		public Button	CloseButton;

		/// <summary>
		/// 終了時に呼ばれるコールバック.
		/// </summary>
		private System.Action	call_;

		/// <summary>
		/// セットアップ.
		/// </summary>
		/// <param name="api">報酬の情報.</param>
		/// <param name="call">終了時に呼ばれるコールバック.</param>
		public void Setup(Api.Mission.ObtainAll api, System.Action call)
		{
			// ダイアログ生成処理と同時に文字列を構築.
			PresentText.text = GetMessage(api.rewards);
			call_ = call;
		}
		/// <summary>
		/// セットアップ.
		/// </summary>
		/// <param name="api">報酬の情報.</param>
		/// <param name="call">終了時に呼ばれるコールバック.</param>
		public void Setup(Api.Mission.Obtain api, System.Action call)
		{
			// ダイアログ生成処理と同時に文字列を構築.
			PresentText.text = GetMessage(api.rewards);
			call_ = call;
		}

		/// <summary>
		/// メッセージテキストを取得.
		/// </summary>
		/// <param name="rewards">報酬の一覧.</param>
		/// <returns>メッセージテキスト.</returns>
		private string GetMessage(IEnumerable<dmRewardData> rewards)
		{
			// Rewards are grouped by name in first-seen order; a later reward with the same name
			// folds into the earlier entry instead of getting its own line. An empty list yields
			// an empty string.
			var messages = new List<MessageItem>();
			foreach (var e in rewards) {
				var item = new MessageItem(e);
				// Match is asked on the existing entry, so a Chara already in the list never
				// absorbs anything, and each Chara reward keeps its own line.
				var index = messages.FindIndex((m) => m.Match(item));
				if (index >= 0) {
					messages[index].Merge(item);
				} else {
					messages.Add(item);
				}
			}

			// 見出し文字列を構築.
			bool first = true;
			var sb = new System.Text.StringBuilder();
			// Newline goes only between entries, so the text has no trailing newline.
			foreach (var item in messages) {
				if (first) {
					first = false;
				} else {
					sb.Append("\n");
				}
				sb.Append(item.ToString());
			}
			return sb.ToString();
		}

		/// <summary>
		/// 初期化処理.
		/// </summary>
		private void Start()
		{
			// SE再生.
			dmSe.Instance.Play(dmSe.Achievement.clip);

			// ボタンコールバックの登録.
			CloseButton.onClick.AddListener(OnClick);
		}

		/// <summary>
		/// ボタンがクリックされた時の処理.
		/// </summary>
		private void OnClick()
		{
			// Disabled first so a second tap during the close animation cannot trigger another
			// close or a second callback.
			CloseButton.interactable = false;
			GetComponent<Animator>().SetTrigger("window_close");
			// Destruction waits 0.5 s so the close animation can play; the callback below runs
			// right away, before the object is gone.
			Destroy(gameObject, 0.5f);
			// 終了コールバック.
			if (call_ != null) {
				call_();
			}
		}

		/// <summary>
		/// 獲得アイテム.
		/// </summary>
		private class MessageItem
		{
			/// <summary>
			/// アイテム名.
			/// </summary>
			public string name;

			/// <summary>
			/// 獲得個数.
			/// </summary>
			public int number;

			/// <summary>
			/// アイテムの種別.
			/// </summary>
			public dmRewardData.Genre genre;
			
			/// <summary>
			/// コンストラクタ.
			/// </summary>
			/// <param name="data">アイテム情報.</param>
			public MessageItem(dmRewardData data)
			{
				name = data.name;
				number = data.number;
				genre = data.genre;
			}

			/// <summary>
			/// 同一のアイテムか.
			/// </summary>
			/// <param name="other">比較対象.</param>
			/// <returns>合致結果.</returns>
			public bool Match(MessageItem other)
			{
				// 同名で個体のアイテム以外は合致とする.
				return name == other.name && genre != dmRewardData.Genre.Chara;
			}

			/// <summary>
			/// アイテム情報を結合.
			/// </summary>
			/// <param name="other">結合対象.</param>
			/// <remarks>同一アイテムと判定されたことを前提とする.</remarks>
			public void Merge(MessageItem other)
			{
				// Only Item merges add counts; other genres keep the first entry's number, so two
				// same-named non-Item rewards show once with the first count.
				switch (other.genre) {
				case dmRewardData.Genre.Item:
					// アイテムの場合は個数のみ加算.
					number += other.number;
					break;
				default:
					// 他は似たような結果になるだけなので省略.
					break;
				}
			}

			/// <summary>
			/// 文字列に変換.
			/// </summary>
			/// <returns>文字列.</returns>
			public override string ToString()
			{
				// A count of 1 shows the bare name; otherwise the name gets an "x" count suffix,
				// e.g. a merged 2 + 3 shows as the name followed by "x5".
				if (number == 1) {
					return name;
				} else {
					return name + "x" + number.ToString();
				}
			}
		}
	}
}
