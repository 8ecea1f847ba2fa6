/*
 * Claims one or more presents by posting their ids under a "list" key, then merges the server
 * reply into the shared dmPlayer.Instance. Parse requires a "rewards" list, which it keeps for the
 * rewards property. The optional "items", "characters", "masterskills", "powerupbonus" and "point"
 * sections each update the matching player collection. Parsing stops at the first section that
 * fails, so sections handled before it stay applied to the player.
 */
using System.Collections.Generic;

namespace Api.Present{
	public class Obtain:ApiBase{
		List<string> obtains_;
		List<dmRewardData> rewards_=new List<dmRewardData>();

		/// <summary>
		/// Wraps a single id in a new list so the request body has the same shape as with the list
		/// overload.
		/// </summary>
		public Obtain(string id){
			obtains_=new List<string>();
			obtains_.Add(id);
			SetPostData(new PostData(obtains_));
		}

		public Obtain(List<string> list){
			// The caller's list is kept by reference and also handed to PostData, so later changes
			// to it show in both obtains and the posted body.
			obtains_=list;
			SetPostData(new PostData(list));
		}

		public override string endPoint {
			get { return "/present/obtain"; }
		}

		public override Method method {
			get { return Method.Post; }
		}

		public override bool Parse(JSONObject json){
			if(!json.HasField("rewards"))return JsonTool.Log("rewards", false);
			if(!JsonTool.ParseList<dmRewardData>(json["rewards"], ref rewards_)){
				return JsonTool.Log("rewards", false);
			}

			dmPlayer player=dmPlayer.Instance;
			if(json.HasField("items")){
				List<dmItemSet> l=new List<dmItemSet>();
				if(!JsonTool.ParseList<dmItemSet>(json["items"], ref l)){
					return JsonTool.Log("items", false);
				}
				foreach(dmItemSet data in l){
					dmItemSet value=null;
					// An item already owned only has its count replaced; an unknown item number
					// adds the parsed dmItemSet object itself.
					if(player.items.TryGetValue(data.no, out value)){
						value.number=data.number;
					}else{
						player.items.Add(data.no, data);
					}
				}
			}
			if(json.HasField("characters")){
				List<dmCharacter> l=new List<dmCharacter>();
				if(!JsonTool.ParseList<dmCharacter>(json["characters"], ref l)){
					return JsonTool.Log("characters", false);
				}
				foreach(dmCharacter c in l){
					// A character entry replaces the stored object wholesale, whereas items keep
					// their existing object.
					if(player.characters.ContainsKey(c.characterNo)){
						player.characters[c.characterNo]=c;
					}else{
						player.characters.Add(c.characterNo, c);
					}
				}
			}
			if(json.HasField("masterskills")){
				List<Api.My.MasterSkillData> l=new List<Api.My.MasterSkillData>();
				if(!JsonTool.ParseList<Api.My.MasterSkillData>(json["masterskills"], ref l)){
					return JsonTool.Log("masterskills", false);
				}
				foreach(Api.My.MasterSkillData mdata in l){
					dmMasterSkillData value=null;
					if(player.masterskills.TryGetValue(mdata.no, out value)){
						value.level=mdata.level;
						value.exp=mdata.exp;
					}else if((value=dmMasterSkillDataSet.Get().Find(mdata.no))!=null){
						value.level=mdata.level;
						value.exp=mdata.exp;
						player.masterskills.Add(value.no, value);
					}else{
						return JsonTool.Log("masterskills", false);
					}
				}
			}
			if(json.HasField("powerupbonus")){
				List<int> l=new List<int>();
				if(!JsonTool.ParseList(json["powerupbonus"], ref l)){
					return JsonTool.Log("powerupbonus", false);
				}
				foreach(int no in l){
					// Bonus numbers already in the player's list are skipped, so a repeated number
					// is added once.
					dmPowerupBonusData res = player.powerupbonus.Find(d => d.no==no);
					if(res!=null)continue;
					if((res=dmPowerupBonusDataSet.Get().Find(no))==null){
						return JsonTool.Log("not found powerupbonus:"+no, false);
					}
					player.powerupbonus.Add(res);
				}
			}
			if(json.HasField("point")){
				dmGamePoint p=new dmGamePoint();
				if(!p.Parse(json["point"]))return JsonTool.Log("point", false);
				player.point=p;
			}
			return true;
		}

		public override void Write(JsonTool.Writer writer){
		}

        public IEnumerable<string> obtains { get { return obtains_; } }
        public IEnumerable<dmRewardData> rewards { get { return rewards_; } }
		private class PostData:JsonTool.IJsonConvetable{
			List<string> list=new List<string>();

			public PostData(string id){ list.Add(id); }
			public PostData(List<string> list){ this.list=list; }
			public bool Parse(JSONObject json) {
				if(!json.IsObject)return false;
				if(!json.HasField("list"))return false;
				return JsonTool.ParseList(json["list"], ref list);
			}
			public void Write(JsonTool.Writer writer) {
				writer.BeginObject();
				writer.Write<List<string>>("list", list);
				writer.EndObject();
			}
		}//class PostData
	}//class Obtain
}//namespace Api.Present
