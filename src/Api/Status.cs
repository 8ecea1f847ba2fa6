namespace Api {
	/// <summary>
	/// The "status" code of a server reply. A reply without one counts as Success (see
	/// ApiInterface.GetStatus). Callers name the success value several ways, so those names share
	/// its value.
	/// The request-specific codes (Friend 10-13, 301, 400-404, 500, 999) are read by the requests
	/// themselves and are kept clear of the values below, because CallApi checks Maintenance,
	/// ResourceUpdate and ClientUpdate on every reply.
	/// </summary>
	public enum Status {
		Success			= 0,
		Ok				= Success,
		OK				= Success,
		Succeeded		= Success,
		NoError			= Success,
		success			= Success,

		// 未登録 (signin/succeed before a reply)
		NoRegist		= 1,

		// メンテナンス中: the dialog shows "maintenance", then the app quits
		Maintenance		= 90,
		// アプリ更新: the dialog shows "versionup", then the store page opens
		ClientUpdate	= 91,
		// リソース更新: back to the title
		ResourceUpdate	= 92,
		// The rest are checked only for fatal requests.
		NewVersion		= 93,
		FraudByItem		= 94,
		RetryOver		= 98,
		// The server also sends this one as the string "99".
		Fatal			= 99,
	}
}
