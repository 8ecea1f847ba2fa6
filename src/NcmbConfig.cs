using UnityEngine;

/// <summary>
/// Keys of the NIFTY Cloud mobile backend (push notifications): application key and client key.
/// Like NetworkConfig, each source has its own key names: "ncmbApplicationKey_android" and
/// "ncmbClientKey_android" in remote config, ncmbApplicationKey/ncmbClientKey in the network
/// document, applicationKey/clientKey in saved JSON. An empty value keeps the current key.
/// </summary>
[System.Serializable]
public class NcmbConfig : JsonTool.IJsonConvetable
{
	public string applicationKey = string.Empty;
	public string clientKey = string.Empty;

	/// <summary>
	/// Always returns true; a key that remote config does not have keeps its value.
	/// </summary>
	public bool ParseRemoteConfig()
	{
		Set(dmFirebaseRemoteConfigUtility.GetString("ncmbApplicationKey_android"),
			dmFirebaseRemoteConfigUtility.GetString("ncmbClientKey_android"));
		return true;
	}

	/// <summary>
	/// The keys are optional in the network document, but when present they must be strings.
	/// </summary>
	public bool ParseNetworkConfig(JSONObject json)
	{
		if (json == null || !json.IsObject) {
			return false;
		}
		string app = null;
		string client = null;
		if (json.HasField("ncmbApplicationKey") && !json.GetField(ref app, "ncmbApplicationKey")) {
			return false;
		}
		if (json.HasField("ncmbClientKey") && !json.GetField(ref client, "ncmbClientKey")) {
			return false;
		}
		Set(app, client);
		return true;
	}

	/**
	 * jsonパース
	 */
	public bool Parse(JSONObject json)
	{
		if (json == null || !json.IsObject) {
			return false;
		}
		if (!json.GetField(ref applicationKey, "applicationKey")) {
			return false;
		}
		if (!json.GetField(ref clientKey, "clientKey")) {
			return false;
		}
		return true;
	}

	public void Write(JsonTool.Writer writer)
	{
		writer.BeginObject();
		writer.Write("applicationKey", applicationKey);
		writer.Write("clientKey", clientKey);
		writer.EndObject();
	}

	void Set(string app, string client)
	{
		if (!string.IsNullOrEmpty(app)) {
			this.applicationKey = app;
		}
		if (!string.IsNullOrEmpty(client)) {
			this.clientKey = client;
		}
	}
}
