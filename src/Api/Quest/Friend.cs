/*
 * Fetches the friend candidates for a quest number and degree, sent as {"no", "degree"} with the
 * Get method, and keeps them in the public friends list. Write emits that list under "friends",
 * the same key Parse reads.
 */
using System.Collections.Generic;

namespace Api.Quest{
	public class Friend:ApiBase{
		public class PostData:JsonTool.IJsonConvetable {
			public int no;
			public int degree;

			/// <summary>
			/// The parameterless constructor allows an empty PostData to be filled later by Parse.
			/// </summary>
			public PostData(){}
			public PostData(int no, int degree){
				this.no=no;
				this.degree=degree;
			}

			public bool Parse(JSONObject json) {
				if(!json.IsObject)return JsonTool.Log("must be object", false);
				if(!json.GetField(ref no, "no"))return JsonTool.Log("no", false);
				return json.GetField(ref degree, "degree")||JsonTool.Log("degree", false);
			}
			public void Write(JsonTool.Writer writer) {
				writer.BeginObject();
				writer.Write<int>("no", this.no);
				writer.Write<int>("degree", this.degree);
				writer.EndObject();
			}
		}//class PostData

		public Friend(int no, int degree){
			SetPostData(new PostData(no, degree));
		}

		public List<Ready.dmReadyFriendData> friends=new List<Ready.dmReadyFriendData>();

		public override string endPoint {
			get { return "/quest/friend"; }
		}

		public override Method method {
			get { return Method.Get; }
		}

		public override bool Parse(JSONObject json) {
			if(!json.IsObject)return false;
			if(!json.HasField("friends"))return false;
			// A JSON null means no candidates: the list is emptied and the parse still succeeds,
			// whereas a missing key fails.
			if(json["friends"].IsNull){ friends.Clear(); return true; }
			return JsonTool.ParseList<Ready.dmReadyFriendData>(json["friends"], ref friends)||JsonTool.Log("friends", false);
		}

		public override void Write(JsonTool.Writer writer){
			writer.BeginObject();
			writer.Write<List<Ready.dmReadyFriendData>>("friends", friends);
			writer.EndObject();
		}
	}//class Friend
}//namespace Api.Quest
