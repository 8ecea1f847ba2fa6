/*
 * Starts a quest at a given degree with an optional friend and reads back the waves and enemy
 * appearances the server chose. The constructor keeps that degree's spec so Parse can attach each
 * enemy's group data to its appearance through SetSpec. Write outputs waves and enemies under the
 * same keys Parse reads.
 */
using System.Collections.Generic;

namespace Api.Quest{
	public class Start:ApiBase{
		dmQuestData.dmDegreeData spec_;

		public Start(dmQuestData spec, int no, int degree, dmFriendKind friend_type, string friend_id){
			// spec.degrees is indexed with degree, so degree must be a valid index or key for that
			// quest.
			this.spec_=spec.degrees[degree];
			SetPostData(new PostData(no, degree, friend_type, friend_id));
		}
		public Start(dmQuestData spec, int no, int degree, Ready.dmReadyFriendData friend){
			this.spec_=spec.degrees[degree];
			if(friend!=null){
				SetPostData(new PostData(no, degree, friend.kind, friend.GetApiFriendId()));
			}else{
				// Without a friend, the request sends dmFriendKind.None with the id string "0".
				SetPostData(new PostData(no, degree, dmFriendKind.None, "0"));
			}
		}

		public override string endPoint {
			get { return "/quest/start"; }
		}

		public override Method method {
			get { return Method.Post; }
		}

		List<int> waves_=new List<int>();
		public List<int> waves{ get{ return waves_; } }

		List<dmEnemyAppearance> enemies_=new List<dmEnemyAppearance>();
		public List<dmEnemyAppearance> enemies{ get{ return enemies_; } }

		public override bool Parse(JSONObject json) {
			// Both lists are cleared first so entries from an earlier reply never remain.
			waves_.Clear();
			enemies_.Clear();
			if(!json.IsObject)return JsonTool.Log("must be object", false);
			//waves
			if(json.HasField("waves") && !JsonTool.ParseList(json["waves"], ref waves_))return JsonTool.Log("waves:"+json.ToString(), false);
			//enemies
			if(json.HasField("enemies")){
				if(!JsonTool.ParseList<dmEnemyAppearance>(json["enemies"], ref enemies_))return JsonTool.Log("enemies:"+json.ToString(), false);
				foreach(var a in this.enemies){
					dmQuestData.dmWaveData wave;
					dmQuestData.dmEnemyGroupData data;
					// Every enemy number must exist in the degree's spec. One unknown number fails
					// the parse, and the appearances before it have already been given their spec.
					if(!spec_.FindEnemy(a.enemyno, out wave, out data)){ return JsonTool.Log("not found enemy group data:"+a.ToString(), false); }
					a.SetSpec(data);
				}
			}
			return true;
		}

		public override void Write(JsonTool.Writer writer){
			writer.BeginObject();
			writer.Write<List<int>>("waves", this.waves);
			writer.Write<List<dmEnemyAppearance>>("enemies", this.enemies);
			writer.EndObject();
		}
		private class PostData:JsonTool.IJsonConvetable {
			public int no;
			public int degree;
			public dmFriendKind friend_type;
			public string friend_id;

		public PostData(int no, int degree, dmFriendKind friend_type, string friend_id){
			this.no=no;
			this.degree=degree;
			this.friend_type=friend_type;
			this.friend_id=friend_id;
		}
		public bool Parse(JSONObject json) {
			if(!json.IsObject)return false;
			if(!json.GetField(ref no, "no"))return false;
			if(!json.GetField(ref degree, "degree"))return false;
			// friendType is read through JsonTool.TryParse as a dmFriendKind, not with GetField,
			// and friendId is read as a string.
			if(!JsonTool.TryParse<dmFriendKind>(json["friendType"], ref friend_type))return false;
			if(!json.GetField(ref friend_id, "friendId"))return false;
			return true;
		}
			public void Write(JsonTool.Writer writer) {
				writer.BeginObject();
				writer.Write<int>("no", this.no);
				writer.Write<int>("degree", this.degree);
				writer.Write<dmFriendKind>("friendType", this.friend_type);
				writer.Write<string>("friendId", this.friend_id);
				writer.EndObject();
			}
		}
	}//class Start
}//namespace Api.Quest
