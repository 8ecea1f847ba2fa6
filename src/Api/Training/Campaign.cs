/*
 * Fetches the training campaign list and its expiry time. Both fields are optional, and Write
 * serializes the current values back out.
 */
#pragma warning disable 0414, 0219, 0693
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Api.Training
{
	public class Campaign : ApiBase
	{
		private List<dmCampaignData> campaigns_ = new List<dmCampaignData>();
		private System.DateTime expireDate_;

		public Campaign ()
		{
		}

		public override string endPoint { get { return "/training/campaign"; } }
		public override Method method { get { return Method.Get; } }

		public IEnumerable<dmCampaignData> campaigns { 
			get {
				return campaigns_;
			}
		}

		public System.DateTime expireDate {
			get {
				return expireDate_;
			}
		}

		public override bool Parse (JSONObject json)
		{
			if (!json.IsObject) {
				return false;
			}
			// キャンペーンなし
			if (json.HasField ("campaigns")) {
				if (!JsonTool.ParseList<dmCampaignData> (json ["campaigns"], ref campaigns_)) {
					return false;
				}
			} else {
				// A missing campaigns field empties the list instead of keeping an earlier one.
				campaigns_.Clear ();
			}

			// キャンペーンなし
			if (json.HasField ("expireDate")) {
				string str = string.Empty;
				if (!json.GetField (ref str, "expireDate", null)) {
					return false;
				}
				// A present but unparsable expireDate fails the whole response.
				if (!TimeFormatter.TryParse (str, out expireDate_)) {
					return false;
				}
			} else {
				// Without expireDate the expiry becomes the current local time at parse.
				expireDate_ = System.DateTime.Now;
			}

			return true;
		}

		public override void Write (JsonTool.Writer writer)
		{
			writer.BeginObject ();
			writer.Write ("campaigns", campaigns);
			writer.Write ("expireDate", TimeFormatter.LocalTimeString (expireDate_));
			writer.EndObject ();
		}
	}
}
