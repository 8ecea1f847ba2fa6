/*
 * Continues a quest by spending an item: the request carries the item number, and the reply's
 * point totals and item counts replace the player's. Before overwriting, Parse stores the previous
 * points in beforePoint and, for each item, its count before and after in items.
 */
using System.Collections.Generic;

namespace Api.Quest{
	public class Continue:ApiBase{
		private class PostData:JsonTool.IJsonConvetable {
			public int itemNo;

			public PostData(int itemNo){
				this.itemNo=itemNo;
			}

			public bool Parse(JSONObject json) {
				if(!json.IsObject)return false;
				if(!json.GetField(ref itemNo, "itemNo")){ return false; }
				// An item number of 0 counts as invalid when the body is read back.
				if(itemNo==0){ return false; }
				return true;
			}
			public void Write(JsonTool.Writer writer) {
				writer.BeginObject();
				writer.Write<int>("itemNo", itemNo);
				writer.EndObject();
			}
		}//class PostData

        /// <summary>
        /// For example, item 5 held at 3 and reported as 2 is recorded as (5, 3, 2); an item the
        /// player lacked records before as 0.
        /// </summary>
        public struct UseItemData {
            public int no;
            public int before;
            public int after;

            public UseItemData(int no, int before, int after) {
                this.no = no;
                this.before = before;
                this.after = after;
            }
        }

        public Continue(int itemNo){
			SetPostData(new PostData(itemNo));
		}

		public override string endPoint {
			get { return "/quest/continue"; }
		}

		public override Method method {
			get { return Method.Get; }
		}

        dmGamePoint beforePoint = new dmGamePoint();
        List<UseItemData> items = new List<UseItemData>();
		public override bool Parse(JSONObject json) {
			if(!json.IsObject)return false;
			if(!json.HasField("point"))return false;
			if(!json.HasField("items"))return false;
			dmPlayer player = dmPlayer.Instance;
			dmGamePoint point=new dmGamePoint();
			List<dmItemSet> items = new List<dmItemSet>();
			if(!point.Parse(json["point"]))return false;
			// Both sections are parsed into locals before any player state changes, so a malformed
			// reply leaves the player untouched.
			if(!JsonTool.ParseList<dmItemSet>(json["items"], ref items))return false;
            beforePoint.CopyFrom(dmPlayer.Instance.point);
			dmPlayer.Instance.point=point;
			foreach(dmItemSet i in items){
				dmItemSet value=null;
				if(player.items.TryGetValue(i.no, out value)){
                    this.items.Add(new UseItemData(i.no, value.number, i.number));
					value.number=i.number;
				}else{
                    this.items.Add(new UseItemData(i.no, 0, i.number));
					player.items.Add(i.no, i);
				}
			}
			return true;
		}

		public override void Write(JsonTool.Writer writer){
		}
	}//class Continue
}//namespace Api.Quest
