namespace Party {
	/// <summary>
	/// 編成画面のカード(タブ)の種類。Empty はタブ指定なし。
	/// </summary>
	public enum CardType {
		Empty,
		Daemon,
		Monster,
		Gimmick,
		MasterSkill,
	}
}
