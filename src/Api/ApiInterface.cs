namespace Api {
	/// <summary>
	/// What CallApi needs of a request: where and how to send it, how to read the reply and what
	/// to say when it fails. ApiBase is the implementation every request derives from.
	/// </summary>
	public abstract class ApiInterface {
		public abstract string endPoint { get; }
		public abstract Method method { get; }
		/// <summary>
		/// An auth request is sent without guid and session.
		/// </summary>
		public abstract bool authApi { get; }
		/// <summary>
		/// For a fatal request CallApi itself turns Fatal, RetryOver, NewVersion and FraudByItem
		/// into the error dialog and the return to the title.
		/// </summary>
		public abstract bool fatalApi { get; }
		public abstract JSONObject postData { get; }
		public abstract bool Parse( JSONObject json );
		public abstract string GetErrorMessage( Status status );

		/// <summary>
		/// The status of a reply: its "status" field as a number or a numeric string. No field (or
		/// a reply that is not an object) means Success; a field that is not a number reads as
		/// Fatal.
		/// </summary>
		public static Status GetStatus( JSONObject json ) {
			if( json == null || !json.IsObject || !json.HasField( "status" ) ) {
				return Status.Success;
			}
			JSONObject status = json["status"];
			if( status.IsNumber ) {
				return (Status)(int)status.i;
			}
			int value = 0;
			if( status.IsString && int.TryParse( status.str, out value ) ) {
				return (Status)value;
			}
			if( status.IsNull ) {
				return Status.Success;
			}
			return Status.Fatal;
		}
	}
}
