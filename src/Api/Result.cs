namespace Api {
	/// <summary>
	/// The "result" code of a reply that reports its own outcome (My.ExpandUpdate). Any code other
	/// than Success is a failure; the server's message says why.
	/// </summary>
	public enum Result {
		Success			= 0,
		Failure			= 1,
	}
}
