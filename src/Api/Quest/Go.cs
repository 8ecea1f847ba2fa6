/*
 * Starts a quest run and updates the player's stamina: a non-null "stamina" object in the reply
 * replaces it. Otherwise the quest's stamina cost, captured at construction, is deducted locally.
 */
namespace Api.Quest{
	public class Go:ApiBase{
		int stamina;
        public Go(dmQuestData quest){
			stamina=quest.stamina;
		}

		public override string endPoint {
			get { return "/quest/go"; }
		}

		public override Method method {
			get { return Method.Get; }
		}

		public override bool Parse(JSONObject json) {
			if(json.IsObject && json.HasField("stamina") && !json["stamina"].IsNull){
				dmStamina stamina=new dmStamina();
				if(stamina.Parse(json["stamina"]))dmPlayer.Instance.stamina=stamina;
			}else{
				dmPlayer.Instance.stamina.Use(this.stamina);
			}
			return true;
		}

		public override void Write(JsonTool.Writer writer){}
	}//class Go
}//namespace Api.Quest
