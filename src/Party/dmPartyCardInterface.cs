using System;

namespace Party {
	/// <summary>
	/// 編成画面のカード(キャラ、空き、マスタースキル)共通の口
	/// </summary>
	public interface dmPartyCardInterface {
		/// <summary>
		/// カードの種類と位置、押された時の通知先を設定する
		/// </summary>
		void SetOnCall(CardType cardType, int cardIndex, Action<CardType, int> call);
	}
}
