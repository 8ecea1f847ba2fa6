/*
 * Fetches the status of all quests, passes "questlist" to dmQuestDataSet.Instance.UpdateStatusAll,
 * and names Special.OpenList as the follow-up call through afterApi.
 */
namespace Api.Quest{
	public class List:ApiBase{
		public List(){
		}

		public override string endPoint {
			get { return "/quest/list"; }
		}

		public override Method method {
			get { return Method.Get; }
		}

		public override ApiInterface afterApi {
			get{ return new Special.OpenList(); }
		}

		public override bool Parse(JSONObject json) {
			return dmQuestDataSet.Instance.UpdateStatusAll(json["questlist"]);
		}

		public override void Write(JsonTool.Writer writer){}
	}//class List
}//namespace Api.Quest
