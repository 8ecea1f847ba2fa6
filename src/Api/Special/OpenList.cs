/*
 * Fetches the list of open special events and hands it to dmPlayer through SetOpenSpecialEvents.
 */
#pragma warning disable 0414, 0219, 0693
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Api.Special
{
	public class OpenList : ApiBase
	{
		private List<dmSpecialOpenData> specialList_ = new List<dmSpecialOpenData>();
		
		public OpenList()
		{
		
		}

		public override string endPoint { get { return "/special/openlist"; } }
		public override Method method { get { return Method.Get; } }

		public IEnumerable<dmSpecialOpenData> specialList {
			get {
				return specialList_;
			}
		}

		public override bool Parse (JSONObject json)
		{
			// listがない場合は問題なし
			if (!json.HasField ("specialList")) {
				// The list is emptied but the player's open events are left as they were.
				specialList_.Clear ();
				return true;
			}

			// パースに失敗したら通信失敗扱い
			if (!JsonTool.ParseList<dmSpecialOpenData> (json ["specialList"], ref specialList_)) {
				// Cleared so a failed parse leaves specialList empty rather than half filled.
				specialList_.Clear ();
				return false;
			}
			dmPlayer.Instance.SetOpenSpecialEvents (specialList_);

			return true;
		}

		public override void Write (JsonTool.Writer writer)
		{
			writer.BeginObject ();
			writer.Write ("specialList", specialList);
			writer.EndObject ();
		}
	}
}
