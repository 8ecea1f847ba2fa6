/*
 * Base class for the request classes. Subclasses supply the endpoint, the method, reply parsing
 * and serialization. They inherit defaults for auth, fatal handling, retries and chained requests.
 * The post body is held as a JSONObject that subclasses set through SetPostData, usually from
 * their constructor.
 */
using UnityEngine;

namespace Api {
	public abstract class ApiBase : ApiInterface, JsonTool.IJsonConvetable {
		private JSONObject postdata_;

		public abstract override string endPoint {
			get;
		}
        public abstract override Method method {
			get;
		}
		public abstract override bool Parse( JSONObject json );
		public abstract void Write( JsonTool.Writer writer );

		protected ApiBase() {
		}

		public override bool authApi {
			get { return false; }
		}

		public override bool fatalApi {
			get { return true; }
		}

		public virtual int retryCount {
			get { return 3; }
		}

		public override JSONObject postData {
			get { return postdata_;		}
		}

		/// <summary>
		/// Converts the object to a JSON string through its Write method, then parses that string
		/// back into the JSONObject kept as the post body.
		/// </summary>
		public void SetPostData(JsonTool.IJsonConvetable postdata) {
			var writer = new JsonTool.Writer();
			postdata.Write(writer);
			string t = writer.ToString();
			postdata_ = new JSONObject(t, -2, false, false);
		}
		public void SetPostData(JSONObject postdata) {
			postdata_ = postdata;
		}

		public virtual ApiInterface beforeApi {
			get	{ return null; }
		}
		public virtual ApiInterface afterApi {
			get { return null; }
		}

		public virtual void beforeApiDone(ApiInterface api, Status status) {
		}
		public virtual void beforeApiError(ApiInterface api, Status status) {
		}
		public virtual void afterApiDone(ApiInterface api, Status status) {
		}
		public virtual void afterApiError(ApiInterface api, Status status) {
		}
		public virtual void Done(Status status) {
		}

		public override string GetErrorMessage(Status status) {
			return "タイトルに戻ります。";
		}
	}
}
