/*
 * Reports a lost quest: PostData gathers battle statistics from a dmQuest, and the constructor
 * writes them to a cache file through dmCrypt before anything is sent. While that file exists,
 * LoadCache can rebuild the same request from it, and Done deletes it. PostData's Write and Parse
 * use the same keys, so a cached object reads back into the same fields.
 */
using System.Collections.Generic;

namespace Api.Quest{
	public class Lose:ApiBase{
		/// <summary>
		/// Cache file location shared by the write, existence check, load and removal.
		/// </summary>
		public const string Path="/../lose.dat";

		private class PostData:JsonTool.IJsonConvetable{
			List<int> kills=new List<int>();
			Dictionary<int,int> killElements=new Dictionary<int,int>();
			List<int> realtimeEvolve=new List<int>();
			int totalKill;
			int totalKilled;
			List<int> summon=new List<int>();
			List<int> enemies=new List<int>();
			int activeSkillCount;

		public PostData(){
		}
		/// <summary>
		/// Every field is filled from the quest's state at this moment, so the report reflects the
		/// battle as it stood when Lose was created.
		/// </summary>
		public PostData(global::Quest.dmQuest quest){
			enemies.AddRange(quest.GetPopupEnemies());
			kills.AddRange(quest.GetKillNormalEnemies());
			killElements=quest.GetKillAllEnemies();
			//今回の戦闘でリアルタイムで進化していたカードの情報
			var it=quest.GetRealtimeEvolveList();
			while(it.MoveNext()){
				var data=dmElementDataSet.Get().Find(it.Current);
				// Only evolved entries whose element type is Player or Monster are reported; other
				// types are skipped.
				if(data.type!=dmElementData.ElementType.Player && data.type!=dmElementData.ElementType.Monster)continue;
				realtimeEvolve.Add(it.Current);
			}
			//敵を倒した回数が必要
			var value=quest.GetCondValue(dmTrigger.Killed, dmTriggerData.Genre.Side, 2);
			// A condition the quest does not track counts as 0 instead of failing.
			totalKill=value==null? 0:value.value;
			//自分を倒された回数が必要
			value=quest.GetCondValue(dmTrigger.Killed, dmTriggerData.Genre.Side, 1);
			totalKilled=value==null? 0:value.value;
			//サモン回数が必要
			var dic=quest.GetElementCondList(dmTrigger.TotalSummonCount);
			foreach(var kv in dic){
				// Only the element numbers are kept; the counts in the dictionary values are not
				// sent.
				summon.Add(kv.Key);
			}
			//アクティブスキルの使用回数が必要
			value=quest.GetCondValue(dmTrigger.ActiveSkillCount, dmTriggerData.Genre.Side, 1);
			activeSkillCount=value==null? 0:value.value;
		}
		public bool Parse(JSONObject json) {
			if(!json.IsObject)return JsonTool.Log("object", false);
			// Every list and count field is required, while killElements may be absent, which
			// leaves the dictionary as it was.
			if(!JsonTool.ParseList(json["kills"], ref kills))return JsonTool.Log("kills:"+json.ToString(), false);
			if(!JsonTool.ParseList(json["realtimeEvolve"], ref realtimeEvolve))return JsonTool.Log("realtimeEvolve:"+json.ToString(), false);
			if(!json.GetField(ref totalKill, "totalKill"))return JsonTool.Log("totalKill:"+json.ToString(), false);
			if(!json.GetField(ref totalKilled, "totalKilled"))return JsonTool.Log("totalKilled:"+json.ToString(), false);
			if(!JsonTool.ParseList(json["summon"], ref summon))return JsonTool.Log("summon:"+json.ToString(), false);
			if(!JsonTool.ParseList(json["enemies"], ref enemies))return JsonTool.Log("enemies:"+json.ToString(), false);
			if(!json.GetField(ref activeSkillCount, "activeSkillCount"))return JsonTool.Log("activeSkillCount:"+json.ToString(), false);
			if(json.HasField("killElements")){
				var elements=json["killElements"];
				if(!elements.IsObject)return JsonTool.Log("killElements:"+json.ToString(), false);
				killElements.Clear();
				// Keys and values are read by index from parallel lists. Each key must parse as an
				// integer, and each value may be a number or a numeric string, so {"12":"3"} gives
				// entry 12 with value 3.
				for(int i=0;i<elements.keys.Count;++i){
					int key=0; int value=0;
					if(!int.TryParse(elements.keys[i], out key)){
						return JsonTool.Log("killElements:["+i+"] key is not number... => "+json.ToString(), false);
					}
					if(elements.list[i].IsNumber){
						value=(int)elements.list[i].i;
					}else if(elements.list[i].IsString){
						if(!int.TryParse(elements.list[i].str, out value)){
							return JsonTool.Log("killElements:["+i+"] value is not number... => "+json.ToString(), false);
						}
					}else{
						return JsonTool.Log("killElements:["+i+"] value is not number... => "+json.ToString(), false);
					}
					// A repeated key keeps its last value.
					if(killElements.ContainsKey(key)){
						killElements[key]=value;
					}else{
						killElements.Add(key, value);
					}
				}
			}
			return true;
		}
			public void Write(JsonTool.Writer writer) {
				writer.BeginObject();
				writer.Write<List<int>>("kills", kills);
				writer.Write<Dictionary<int,int>>("killElements", killElements);
				writer.Write<List<int>>("realtimeEvolve", realtimeEvolve);
				writer.Write<int>("totalKill", totalKill);
				writer.Write<int>("totalKilled", totalKilled);
				writer.Write<List<int>>("summon", summon);
				writer.Write<List<int>>("enemies", enemies);
				writer.Write<int>("activeSkillCount", activeSkillCount);
				writer.EndObject();
			}
		}//class PostData

		public Lose(global::Quest.dmQuest quest){
			var data=new PostData(quest);
			SetPostData(data);
			// The file is written at construction, before any sending, so LoadCache can rebuild
			// this report until Done removes the file.
			dmCrypt.WriteToFile(Path, data);
		}

		private Lose(PostData postdata){
			SetPostData(postdata);
		}

		public override string endPoint {
			get { return "/quest/lose"; }
		}

		public override Method method {
			get { return Method.Post; }
		}

		public static bool CacheExists{
			get{
				return dmParams.CacheFileExists(Path);
			}
		}

		public static Lose LoadCache(){
			// Returns null when there is no file or it cannot be read into a PostData; otherwise
			// it uses the private constructor, so the file is not written again.
			if(!CacheExists)return null;
			var data=new PostData();
			if(!dmCrypt.LoadFromFile(Path, data))return null;
			return new Lose(data);
		}

		public override bool Parse(JSONObject json) {
			return true;
		}

		public override void Write(JsonTool.Writer writer){
		}

		public override void Done(Status status){
			base.Done(status);
			// The cache is removed whatever the status CallApi passes with a successful send.
			dmParams.CacheFileRemove(Path);
		}
	}//class Lose
}//namespace Api.Quest
