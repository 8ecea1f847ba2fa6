namespace Party {
	/// <summary>
	/// キャラ一覧での固定位置。First は常に先頭、Last は常に末尾、Normal は並び替えに従う。
	/// None は位置指定のない項目(並び替えの固定判定をしない)。
	/// </summary>
	public enum dmCharaListPosition {
		None,
		Normal,
		First,
		Last,
	}
}
