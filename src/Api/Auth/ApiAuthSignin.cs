/*
 * Defines the account requests. Signin and Signup send the device's identity and versions taken
 * from dmPlayer.Instance; Succeed sends a mail address, a code and a newly made GUID. Each parser
 * stores the returned session in dmPlayer. Signin and Signup also pass any non-empty resource
 * version to dmPlayer. When no resource update is reported, afterApi chains a Buy.ItemList request
 * whose items are then handed to dmStoreManager. All three are auth requests, and none is fatal.
 */
namespace Api.Auth {
	public class Signin : ApiBase {
		class PostData : JsonTool.IJsonConvetable {
			private string guid;
			private string clientVersion;
			private string resourceVersion;
			private string os;
			private string platform;
			private string deviceToken;
			/// <summary>
			/// Captures its values from dmPlayer.Instance at construction; deviceToken is always
			/// sent empty.
			/// </summary>
			public PostData() {
				guid = dmPlayer.Instance.guid;
				clientVersion = dmPlayer.Instance.clientVersion;
				resourceVersion = dmPlayer.Instance.resourceVersion;
				os = dmPlayer.Instance.os;
				platform = dmPlayer.Instance.platform;
				deviceToken = string.Empty;
			}
            /// <summary>
            /// Reads the same six fields that Write emits and fails on the first one that is
            /// missing.
            /// </summary>
            public bool Parse(JSONObject json) {
                if( ! json.IsObject ) {
                    return false;
                }
                if( ! json.GetField( ref guid, "guid" ) ) {
                    return false;
                }
                if( ! json.GetField( ref clientVersion, "clientVersion" ) ) {
                    return false;
                }
                if( ! json.GetField( ref resourceVersion, "resourceVersion" ) ) {
                    return false;
                }
                if( ! json.GetField( ref os, "os" ) ) {
                    return false;
                }
                if( ! json.GetField( ref platform, "platform" ) ) {
                    return false;
                }
                if( ! json.GetField( ref deviceToken, "deviceToken" ) ) {
                    return false;
                }
                return true;
            }
			public void Write(JsonTool.Writer writer) {
				writer.BeginObject();
				writer.Write<string>("guid", guid);
				writer.Write<string>("clientVersion", clientVersion);
				writer.Write<string>("resourceVersion", resourceVersion);
				writer.Write<string>("os", os);
				writer.Write<string>("platform", platform);
				writer.Write<string>("deviceToken", deviceToken);
				writer.EndObject();
			}
		}

		public Signin() {
			SetPostData(new PostData());
		}

		public override string endPoint {
			get { return "/signin"; }
		}
		public override Method method {
			get { return Method.Post; }
		}

		public override bool authApi {
			get { return true; }
		}
		public override bool fatalApi {
			get { return false; }
		}

		// 処理ステータス;
		private int status_;
		// セッションキー;
		private string session_;
		// メッセージ;
		private string message_;
		// 更新通知の必要なし;
		private bool resourceUpdate_;

		public int status {
			get { return status_; }
		}
		public string session {
			get { return session_; }
		}
		public string message {
			get { return message_; }
		}

		public override bool Parse(JSONObject json) {
            if( ! json.IsObject ) {
				return JsonTool.Log( "must be object", false );
            }
			// A reply without "status" is treated as success.
			if (!json.GetField(ref status_, "status")) {
				status_ = (int)Status.Success;
			}
			// On success, the session is required and stored in dmPlayer. On failure, the session
			// is cleared and the message is kept if present. Parse still returns true in both
			// cases, so callers must check status.
			if (status_ == (int)Status.Success) {
				if (!json.GetField(ref session_, "session")) {
					return JsonTool.Log( "session", false );
				}
				dmPlayer.Instance.SetSession(session);
				message_ = null;
			} else {
				// メッセージは任意;
				if (!json.GetField(ref message_, "message")) {
					message_ = null;
				}
				session_ = null;
			}
			// resourceUpdate_ takes the return value of SetResourceVersion. A missing or empty
			// version leaves it unchanged.
			if (json.HasField("resourceVersion")) {
				string resource = null;
				if (json.GetField(ref resource, "resourceVersion") &&
				    !string.IsNullOrEmpty(resource)) {
					resourceUpdate_ = dmPlayer.Instance.SetResourceVersion(resource);
				}
			}
			return true;
		}

		/// <summary>
		/// Writes the parsed reply back out as status, plus session or message when either is set.
		/// </summary>
		public override void Write(JsonTool.Writer writer) {
			writer.BeginObject();
			writer.Write<int>("status", status_);
			if (session_ != null) {
				writer.Write<string>("session", session_);
			}
			if (message_ != null) {
				writer.Write<string>("message", message_);
			}
			writer.EndObject();
		}

		/// <summary>
		/// Chains Buy.ItemList only after a successful sign-in that reported no resource update.
		/// </summary>
		public override ApiInterface afterApi {
			get {
				if (status_ != (int)Status.Success) {
					// ステータスが不正なら、この処理で何もできる事がないのでnull;
					return null;
				}

				// 更新通知の必要あり;
				if (resourceUpdate_ == true) {
					return null;
				}

				return new Buy.ItemList();
			}
		}

		/// <summary>
		/// Receives the chained request's result; any other request type is ignored.
		/// </summary>
		public override void afterApiDone(ApiInterface api, Status status) {
			Buy.ItemList itemList = api as Buy.ItemList;
			if (itemList != null) {
				// レシートチェック
				dmStoreManager.Get(itemList.items);
			}
		}
	}

	/// <summary>
	/// Signup sends the same post body as Signin, but its reply has no status field and the session
	/// is mandatory.
	/// </summary>
	public class Signup : ApiBase {
		class PostData : JsonTool.IJsonConvetable {
			private string guid;
			private string clientVersion;
			private string resourceVersion;
			private string os;
			private string platform;
			private string deviceToken;
			public PostData() {
				guid = dmPlayer.Instance.guid;
				clientVersion = dmPlayer.Instance.clientVersion;
				resourceVersion = dmPlayer.Instance.resourceVersion;
				os = dmPlayer.Instance.os;
				platform = dmPlayer.Instance.platform;
				deviceToken = string.Empty;
			}
            public bool Parse(JSONObject json) {
                if( ! json.IsObject ) {
                    return false;
                }
                if( ! json.GetField( ref guid, "guid" ) ) {
                    return false;
                }
                if( ! json.GetField( ref clientVersion, "clientVersion" ) ) {
                    return false;
                }
                if( ! json.GetField( ref resourceVersion, "resourceVersion" ) ) {
                    return false;
                }
                if( ! json.GetField( ref os, "os" ) ) {
                    return false;
                }
                if( ! json.GetField( ref platform, "platform" ) ) {
                    return false;
                }
                if( ! json.GetField( ref deviceToken, "deviceToken" ) ) {
                    return false;
                }
                return true;
            }

            public void Write(JsonTool.Writer writer) {
				writer.BeginObject();
				writer.Write<string>("guid", guid);
				writer.Write<string>("clientVersion", clientVersion);
				writer.Write<string>("resourceVersion", resourceVersion);
				writer.Write<string>("os", os);
				writer.Write<string>("platform", platform);
				writer.Write<string>("deviceToken", deviceToken);
				writer.EndObject();
			}
		}

		// メッセージ;
		public string message;

		// 更新通知の必要なし;
		private bool resourceUpdate_;

		public Signup() {
			SetPostData(new PostData());
		}

		public override string endPoint {
			get { return "/signup"; }
		}
		public override Method method {
			get { return Method.Post; }
		}

		public override bool authApi {
			get { return true; }
		}
		public override bool fatalApi {
			get { return false; }
		}

		/// <summary>
		/// Reports the outcome to dmPlayer either way: SetSigninSuccessed on a full parse,
		/// SetSigninFailed on any failure.
		/// </summary>
		public override bool Parse(JSONObject json) {
			if (ParseInner(json)) {
				dmPlayer.Instance.SetSigninSuccessed();
				return true;
			} else {
				dmPlayer.Instance.SetSigninFailed();
				return false;
			}
		}

		/// <summary>
		/// Fails on a reply that is not an object or has no session; in those cases nothing is
		/// stored in dmPlayer.
		/// </summary>
		private bool ParseInner(JSONObject json) {
			string session = null;
			if (!json.IsObject) {
				return false;
			}
			if (!json.GetField(ref session, "session")) {
				return false;
			}
			// メッセージは省略可能
			if (!json.GetField(ref message, "message")) {
				message = null;
			}
			dmPlayer.Instance.SetSession(session);
			if (json.HasField("resourceVersion")) {
				string resource = null;
				if (json.GetField(ref resource, "resourceVersion") &&
				    !string.IsNullOrEmpty(resource)) {
					resourceUpdate_ = dmPlayer.Instance.SetResourceVersion(resource);
				}
			}
			return true;
		}

		/// <summary>
		/// Writes the session currently held by dmPlayer, not anything kept by this request.
		/// </summary>
		public override void Write(JsonTool.Writer writer) {
			writer.BeginObject();
			writer.Write<string>("session", dmPlayer.Instance.session);
			writer.EndObject();
		}

		/// <summary>
		/// Unlike Signin, there is no status to check, so Buy.ItemList is chained whenever no
		/// resource update was reported.
		/// </summary>
		public override ApiInterface afterApi {
			get {
				// 更新通知の必要あり;
				if( resourceUpdate_ == true ) {
					return null;
				}

				return new Buy.ItemList();
			}
		}

		public override void afterApiDone(ApiInterface api, Status status) {
			Buy.ItemList itemList = api as Buy.ItemList;
			if (itemList != null) {
				// レシートチェック
				dmStoreManager.Get(itemList.items);
			}
		}
	}

	/// <summary>
	/// Succeed posts a mail address and a code together with a GUID made for this device. On
	/// success, it writes that GUID through dmPlayer. It is tried only once.
	/// </summary>
	public class Succeed : ApiBase {
		class PostData : JsonTool.IJsonConvetable {
			private string mailaddr;
			private string code;
			private string guid;
			public PostData(string mailaddr, string code, string guid) {
				this.mailaddr = mailaddr;
				this.code = code;
				this.guid = guid;
			}
            public bool Parse(JSONObject json) {
                if( ! json.IsObject ) {
                    return false;
                }
                if( ! json.GetField( ref mailaddr, "mailaddr" ) ) {
                    return false;
                }
                if( ! json.GetField( ref code, "code" ) ) {
                    return false;
                }
                if( ! json.GetField( ref guid, "guid" ) ) {
                    return false;
                }
                return true;
            }
            public void Write(JsonTool.Writer writer) {
				writer.BeginObject();
				writer.Write<string>("mailaddr", mailaddr);
				writer.Write<string>("code", code);
				writer.Write<string>("guid", guid);
				writer.EndObject();
			}
		}

		private string guid_;
		private string message_;
		/// <summary>
		/// Starts as NoRegist and keeps that value if Parse never reaches the status assignment.
		/// </summary>
		private Status status_ = Status.NoRegist;

		/// <summary>
		/// The GUID is made before the request is sent and kept, so Parse can write the same value
		/// once the server accepts it.
		/// </summary>
		public Succeed(string mailaddr, string code) {
			guid_ = dmPlayer.Instance.MakeGUID();
			SetPostData(new PostData(mailaddr, code, guid_));
		}

		public override string endPoint {
			get { return "/succeed"; }
		}
		public override Method method {
			get { return Method.Post; }
		}
		public override bool authApi {
			get { return true; }
		}
		public override int retryCount {
			get { return 1; }
		}

		public override bool Parse(JSONObject json) {
			int status = 0;
			string session = null;
			if (!json.IsObject) {
				return false;
			}
			// A missing status means success, but the session is required for any status.
			if (!json.GetField(ref status, "status")) {
				status = (int)Status.Success;
			}
			if (!json.GetField(ref session, "session")) {
				return false;
			}
			if (!json.GetField(ref message_, "message")) {
				message_ = null;
			}

			// 成功、失敗に関わらず、controller.lua上で必要なモジュールをもってる;
			dmPlayer.Instance.SetSession(session);
			// SetSession above runs for every status, while SetSigninSuccessed runs only on
			// success.
			status_ = (Status)status;
			if (status_ == Status.Success) {
				if (session != null) {
					dmPlayer.Instance.SetSigninSuccessed();
				}
			}
			if (status_ == Status.Success) {
				// If the GUID cannot be written, Parse still returns true but status no longer
				// reads Success, so the caller sees the failure through status.
				if (!dmPlayer.Instance.WriteGUID(guid_)) {
					// サーバはOKを出しているが、見つからないREDMINE7586
					// 明確なエラーコードがないためUnknown、Unknwonは再起動に落ちるため999でエラー;
					status_ = (Status)999;
					return true;
				}
			}
			return true;
		}

		/// <summary>
		/// Leaves the writer untouched.
		/// </summary>
		public override void Write(JsonTool.Writer writer) {
		}

		public override bool fatalApi {
			get { return false; }
		}

		public string message {
			get { return message_; }
		}
		public Status status {
			get { return status_; }
		}
	}
}
