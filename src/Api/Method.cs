namespace Api {
	/// <summary>
	/// HTTP method of a request. CallApi sends a Get with the post data on the query string and a
	/// Post with it as a JSON body.
	/// </summary>
	public enum Method {
		Get,
		Post,
	}
}
