/*
 * Requests the achievement state for one quest number, sent as {"no": n} with the Get method. The
 * reply's "achieve" field goes to dmQuestDataSet.Instance.UpdateAchievement, whose result is the
 * parse result.
 */
namespace Api.Quest{
	public class Achieve:ApiBase{
		public class PostData:JsonTool.IJsonConvetable {
			public int no;

			public PostData(int no){
				this.no=no;
			}

			public bool Parse(JSONObject json) {
				if(!json.IsObject)return JsonTool.Log("must be object", false);
				// A missing "no" is logged together with the whole received object before failing.
				return json.GetField(ref no, "no")||JsonTool.Log("no:"+json.ToString(), false);
			}
			public void Write(JsonTool.Writer writer) {
				writer.BeginObject();
				writer.Write<int>("no", this.no);
				writer.EndObject();
			}
		}//class PostData

		public Achieve(int no){
			SetPostData(new PostData(no));
		}

		public override string endPoint {
			get { return "/quest/achieve"; }
		}

		public override Method method {
			get { return Method.Get; }
		}

		public override bool Parse(JSONObject json) {
			return dmQuestDataSet.Instance.UpdateAchievement(json["achieve"]);
		}

		public override void Write(JsonTool.Writer writer) {
		}
	}//class Achieve
}//namespace Api.Quest
