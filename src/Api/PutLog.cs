/*
 * Sends a log line to the server as a posted object holding the player's guid, the message and the
 * level as an integer; the reply body is not read.
 */
namespace Api{
	public class PutLog:ApiBase{
		/// <summary>
		/// Sent by numeric value, so Error is 0 and Log is 3; reordering the members changes what
		/// the server receives.
		/// </summary>
		public enum LogLevel{
			Error = 0,
			Warn,
			Info,
			Log
		}

		public PutLog(LogLevel loglevel, string message){
			SetPostData(new PostData(dmPlayer.Instance.guid, loglevel, message));
		}

		/// <summary>
		/// A message without an explicit level goes out as LogLevel.Log.
		/// </summary>
		public PutLog(string message){
			SetPostData(new PostData(dmPlayer.Instance.guid, LogLevel.Log, message));
		}

		public string guid{
			get{ return dmPlayer.Instance.guid; }
		}

		public LogLevel loglevel{ get; private set; }
		public string message{ get; private set; }

		public override string endPoint {
			get { return "/putlog"; }
		}

		public override Method method {
			get { return Method.Post; }
		}

		public override bool Parse(JSONObject json) {
			return true;
		}

		public override void Write(JsonTool.Writer writer){
		}

		private class PostData:JsonTool.IJsonConvetable{
			string guid;
			LogLevel loglevel;
			string message;
			public PostData(string guid, LogLevel loglevel, string message){
				this.guid=guid;
				this.loglevel=loglevel;
				this.message=message;
			}
			public bool Parse(JSONObject json) {
				if(!json.IsObject)return false;
				if(!json.GetField(ref this.guid, "guid")){ return false; }
				if(!json.GetField(ref this.message, "message")){ return false; }
				int level=0;
				if(!json.GetField(ref level, "loglevel")){ return false; }
				// The integer is cast directly; a value outside 0 to 3 gives a LogLevel with no
				// named member.
				this.loglevel=(LogLevel)level;
				return true;
			}
			public void Write(JsonTool.Writer writer) {
				writer.BeginObject();
				writer.Write<string>("guid", this.guid);
				writer.Write<string>("message", this.message);
				writer.Write<int>("loglevel", (int)this.loglevel);
				writer.EndObject();
			}
		}
	}//class PutLog
}//namespace Api
