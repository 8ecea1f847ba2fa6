using UnityEngine;

/// <summary>
/// Access to the application's settings (ApplicationConfigs): the network URLs, the debug flag,
/// the bundles to load first and the service-close state. The settings are created on first use
/// from the asset the app ships, or with their defaults when there is none; remote config and
/// the network config document then fill them (ApplicationConfigs.Parse*).
/// </summary>
public static class Config
{
	private static ApplicationConfigs configs_;

	public static ApplicationConfigs Get()
	{
		if (configs_ == null)
		{
			configs_ = Resources.Load<ApplicationConfigs>("ApplicationConfigs");
			if (configs_ == null)
			{
				configs_ = ScriptableObject.CreateInstance<ApplicationConfigs>();
			}
		}
		return configs_;
	}

	/// <summary>
	/// Service-close state: "serviceClose" (the state, null while the service runs) and the
	/// messages shown for the refund request and the two closing stages. The keys are the same in
	/// remote config and in JSON, where they sit in the enclosing object (see WriteBody).
	/// </summary>
	[System.Serializable]
	public class CloseStatus
	{
		const string STATUS_KEY = dmFirebaseRemoteConfigUtility.SERVICE_CLOSE_KEY;
		const string REFUND_MESSAGE_KEY = dmFirebaseRemoteConfigUtility.REFUND_MESSAGE_KEY;
		const string CLOSE1_MESSAGE_KEY = dmFirebaseRemoteConfigUtility.CLOSE1_MESSAGE_KEY;
		const string CLOSE2_MESSAGE_KEY = dmFirebaseRemoteConfigUtility.CLOSE2_MESSAGE_KEY;

		public string status;
		public string refundMessage;
		public string close1Message;
		public string close2Message;

		/// <summary>
		/// Remote config answers "null" for a value that is not set (dmFirebaseRemoteConfigUtility
		/// registers that default), and that reads as null here.
		/// </summary>
		public void ParseRemoteConfig()
		{
			status = RemoteValue(STATUS_KEY);
			refundMessage = RemoteValue(REFUND_MESSAGE_KEY);
			close1Message = RemoteValue(CLOSE1_MESSAGE_KEY);
			close2Message = RemoteValue(CLOSE2_MESSAGE_KEY);
		}

		/// <summary>
		/// Reads the four keys from the given object. A key that is missing keeps its value, null
		/// clears it, and any other non-string fails.
		/// </summary>
		public bool Parse(JSONObject json)
		{
			if (json == null || !json.IsObject)
			{
				return false;
			}
			return ParseField(json, STATUS_KEY, ref status)
				&& ParseField(json, REFUND_MESSAGE_KEY, ref refundMessage)
				&& ParseField(json, CLOSE1_MESSAGE_KEY, ref close1Message)
				&& ParseField(json, CLOSE2_MESSAGE_KEY, ref close2Message);
		}

		/// <summary>
		/// Writes the set values as fields of the object being written (no object of its own).
		/// </summary>
		public void WriteBody(JsonTool.Writer writer)
		{
			if (status != null) { writer.Write(STATUS_KEY, status); }
			if (refundMessage != null) { writer.Write(REFUND_MESSAGE_KEY, refundMessage); }
			if (close1Message != null) { writer.Write(CLOSE1_MESSAGE_KEY, close1Message); }
			if (close2Message != null) { writer.Write(CLOSE2_MESSAGE_KEY, close2Message); }
		}

		static string RemoteValue(string key)
		{
			string value = dmFirebaseRemoteConfigUtility.GetString(key);
			return (string.IsNullOrEmpty(value) || value == "null") ? null : value;
		}

		static bool ParseField(JSONObject json, string key, ref string value)
		{
			if (!json.HasField(key))
			{
				return true;
			}
			if (json[key].IsNull)
			{
				value = null;
				return true;
			}
			return json.GetField(ref value, key);
		}
	}
}
