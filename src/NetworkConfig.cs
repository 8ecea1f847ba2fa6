/*
 * Holds four base URLs and builds the information and help page addresses from siteURL. Three
 * loaders fill the URLs. ParseRemoteConfig reads remote-config keys, ParseNetworkConfig reads
 * "home", "api", "spec" and "assets", and Parse reads the "siteUrl"-style keys that Write emits,
 * so Write output can be read back by Parse.
 */
using UnityEngine;
using System;

[System.Serializable]
public class NetworkConfig : JsonTool.IJsonConvetable
{
    public string siteURL = string.Empty;
    public string apiURL = string.Empty;
    public string specURL = string.Empty;
    public string assetURL = string.Empty;

	/// <summary>
	/// Plain concatenation: a siteURL of "S" gives "S/app/information/", and an empty siteURL gives
	/// only the path.
	/// </summary>
	public string informationURL{
		get{
			return siteURL + "/app/information/";
		}
	}

	public string helpURL{
		get{
			return siteURL + "/app/help/";
		}
	}


    public bool ParseRemoteConfig()
    {
        string homeurl = null;
        string api = null;
        string spec = null;
        string assets = null;

        // Each value is logged, then overwrites its field only when non-empty, so a missing remote
        // key keeps the current URL. The method always returns true.
        homeurl = dmFirebaseRemoteConfigUtility.GetString("home_android");
        api = dmFirebaseRemoteConfigUtility.GetString("api_android");
        spec = dmFirebaseRemoteConfigUtility.GetString("spec_android");
        assets = dmFirebaseRemoteConfigUtility.GetString("assets_android");

        UnityEngine.Debug.Log("FirebaseRemoteConfig home => " + homeurl);
        UnityEngine.Debug.Log("FirebaseRemoteConfig api => " + api);
        UnityEngine.Debug.Log("FirebaseRemoteConfig spec => " + spec);
        UnityEngine.Debug.Log("FirebaseRemoteConfig assets => " + assets);

        if (!string.IsNullOrEmpty(homeurl))
        {
            this.siteURL = homeurl;
        }
        if (!string.IsNullOrEmpty(api))
        {
            this.apiURL = api;
        }
        if (!string.IsNullOrEmpty(spec))
        {
            this.specURL = spec;
        }
        if (!string.IsNullOrEmpty(assets))
        {
            this.assetURL = assets;
        }

        return true;
    }

    /// <summary>
    /// All four fields must be readable, or it returns false before any field changes, because
    /// values are read into locals first. Empty values then keep the existing URL.
    /// </summary>
    public bool ParseNetworkConfig(JSONObject json)
	{
		string homeurl = null;
		string api = null;
		string spec = null;
		string assets = null;

		if (!json.IsObject) {
			return false;
		}

		if (!json.GetField(ref homeurl, "home")) {
			return false;
		}

		if (!json.GetField(ref api, "api")) {
			return false;
		}

		if (!json.GetField(ref spec, "spec")) {
			return false;
		}

		if (!json.GetField(ref assets, "assets")) {
			return false;
		}

		if (!string.IsNullOrEmpty (homeurl)) {
			this.siteURL = homeurl;
		}
		if (!string.IsNullOrEmpty (api)) {
			this.apiURL = api;
		}
		if (!string.IsNullOrEmpty (spec)) {
			this.specURL = spec;
		}
		if (!string.IsNullOrEmpty (assets)) {
			this.assetURL = assets;
		}


		return true;
	}

	/**
 * jsonパース
 */
	public bool Parse(JSONObject json)
	{
		// Reads straight into the fields through ref, so a failure on "specUrl" leaves siteURL and
		// apiURL already overwritten. No empty-value check is applied here, unlike the other two
		// loaders.
		if (!json.IsObject) {
			return false;
		}

		if (!json.GetField(ref siteURL, "siteUrl")) {
			return false;
		}

		if (!json.GetField(ref apiURL, "apiUrl")) {
			return false;
		}

		if (!json.GetField(ref specURL, "specUrl")) {
			return false;
		}

		if (!json.GetField(ref assetURL, "assetUrl")) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// Uses the same key names that Parse reads.
	/// </summary>
	public void Write (JsonTool.Writer writer)
	{
		writer.BeginObject ();

		writer.Write("siteUrl", siteURL);
		writer.Write("apiUrl", apiURL);
		writer.Write("specUrl", specURL);
		writer.Write("assetUrl", assetURL);

		writer.EndObject ();
	}

}
