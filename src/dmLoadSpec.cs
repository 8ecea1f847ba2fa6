/*
 * Downloads a spec file by path from the configured spec URL inside a coroutine. It keeps an
 * encrypted local copy under /spec/ and a list of per-name timestamps in /since. Load asks for
 * changes from one hour before the last save. A 304 or an empty body falls back to the cached
 * copy, or to a full re-download when no cache loads, while a non-empty body is stored and its
 * timestamp refreshed. Callers run Load, wait for it, then read done, success, usecache and data;
 * subclasses override GetRequest, LoadCache and SaveCache to change the caching.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

public class dmLoadSpec
{
	public const int HttpNotModified = 304;

	const string SpecCachePath = "/since/";

	string path_;
	/// <summary>
	/// These fields are protected so that subclasses, including their worker threads, can fill them
	/// directly.
	/// </summary>
	protected string data_;
	protected bool usecache_;
	protected bool success_;
	protected bool done_;
	/// <summary>
	/// Null unless SetDebug was called; DebugLog does nothing while it is null.
	/// </summary>
	StringBuilder debugLog_;

	public dmLoadSpec(string path)
	{
		path_ = path;
		// Adds a leading slash so path can be appended straight to the spec URL: "a/b.json"
		// becomes "/a/b.json". A null or empty path is kept as it is.
		if( string.IsNullOrEmpty( path ) == false && path[0] != '/' ) {
			path_ = "/" + path;
		}
	}

	public string path { get { return path_; } }
	public string data { get { return data_; } }
	public bool usecache { get { return usecache_; } }
	public bool success { get { return success_; } }
	public bool done { get { return done_; } }

	public void SetDebug()
	{
		debugLog_ = new StringBuilder();
	}

	~dmLoadSpec()
	{
	}

	public virtual IEnumerator Load()
	{
		// Cache files and timestamp entries are keyed by the file name without its extension, so
		// "/master/item.json" gives "item".
		var name = Path.GetFileNameWithoutExtension(path);
		UnityWebRequest www = GetRequest(name);
		yield return www.SendWebRequest();

		// On a network or HTTP error data is set to empty, not left null, so callers can check
		// data.Length.
		if( www.isNetworkError || www.isHttpError ) {
			Debug.LogFormat("LoadSpec.Load {0} FAILED BY NET WORK ERROR => name:{1}, error:{2}", www.url, name, string.IsNullOrEmpty(www.error) ? "null" : www.error);
			dmSendErrorLog.Instance.SendSync(path + "load error => url:" + www.url + ", err:" + www.error);
			dmDebug.Pop(path + " load error:" + www.error);
			dmPlayer.Instance.error = dmPlayer.Error.Network;
			dmPlayer.Instance.errorMessage = www.error ?? "(unknown)";
			data_ = string.Empty;
			done_ = true;
			usecache_ = false;
			success_ = false;
			www.Dispose();
			yield break;
		}
		else if( (www.responseCode == HttpNotModified) || string.IsNullOrEmpty(www.downloadHandler.text) ) {
			www.Dispose();
			if( LoadCache(name) == true ) {
				usecache_ = true;
				success_ = true;
			}
			else {
				yield return RetrySequence( name );
				// RetrySequence empties data when its request fails, so a zero length covers both
				// a failed request and an empty response.
				if( data.Length == 0 ) {
					Debug.LogFormat("LoadSpec.RetrySequence {0} FAILED => DATA LENGTH IS ZERO", name);
					done_ = true;
					usecache_ = false;
					success_ = false;
					yield break;
				}
			}
		}
		else {
			// This branch is reached only with a non-empty body, so success_ is true here. A
			// failed SaveCache is only recorded through DebugLog and does not change success.
			data_ = www.downloadHandler.text;
			success_ = !string.IsNullOrEmpty(data_);
			usecache_ = false;
			SaveCache(name);
			if( success == false ) {
				Debug.LogFormat("LoadSpec.Load {0} FAILED => name:{1}, response:{2}, error:{3}, length:{4}\n{5}\n========================\n", www.url, name, www.responseCode, string.IsNullOrEmpty(www.error) ? "null" : www.error, data.Length, data);
			}
			www.Dispose();
		}

		// Only the early exits above set done themselves; every other path ends here.
		done_ = true;
	}

	IEnumerator RetrySequence(string name)
	{
		// The tick query gives each request a distinct URL, so an HTTP cache along the way cannot
		// answer it with a stored copy.
		string now = "?tick=" + System.DateTime.Now.Ticks.ToString();

		UnityWebRequest www = UnityWebRequest.Get(Config.Get().networkConfig.specURL + path + now);
		yield return www.SendWebRequest();

		if( www.isNetworkError || www.isHttpError ) {
			dmDebug.Pop( "elemset load error:" + www.error );
			dmPlayer.Instance.error = dmPlayer.Error.Network;
			dmPlayer.Instance.errorMessage = www.error ?? "(unknown)";
			Debug.LogFormat("LoadSpec.RetrySequence {0} FAILED => name:{1}, error:{2}", www.url, name, string.IsNullOrEmpty(www.error) ? "null" : www.error);
			data_ = string.Empty;
			done_ = true;
			usecache_ = false;
			success_ = false;
			www.Dispose();
			yield break;
		}
		data_ = www.downloadHandler.text;
		www.Dispose();

		usecache_ = false;
		// success reflects whether both the cache write and the timestamp save worked. Load checks
		// data's length separately, so an empty body still fails there.
		success_ = SaveCache(name);
	}

	protected virtual UnityWebRequest GetRequest(string name)
	{
		string since_query = string.Empty;
		if( HasSpecCache(name) ) {
			// Starts the from query an hour before the stored time, so a stored 10:00 is sent as
			// 09:00.
			var since_date = GetSpecCache(name).AddHours(-1);
			since_query = "&from=" + TimeFormatter.QueryDateTime( since_date );
		}
		string now = "?tick=" + System.DateTime.Now.Ticks.ToString();
		UnityWebRequest www = UnityWebRequest.Get(Config.Get().networkConfig.specURL + path + now + since_query);

		DebugLog("URL:" + www.url);

		return www;
	}

	protected virtual bool LoadCache(string name)
	{
		// Reads straight into data_ through the out argument.
		return dmCrypt.LoadFromFile("/spec/" + name, out data_);
	}

	protected virtual bool SaveCache(string name)
	{
		// The body is written first and the timestamp only after it, so a failed write leaves the
		// old since entry unchanged.
		if( dmCrypt.WriteToFile("/spec/" + name, data) == false ) {
			DebugLog( "SaveCache:" + name + " FAILED" );
			return false;
		}

		if( SetSpecCache(name) == false ) {
			DebugLog( "SaveSpecSince:" + dmParams.CachePath + "/since.json FAILED" );
			return false;
		}

		if( debugLog_ != null ) {
			DebugLog( "LOAD " + name + " SUCCESSFULL" );
			DebugLog( data );
		}
		return true;
	}

	//
	// Since.
	//
	[System.Serializable]
	class SinceData : JsonTool.IJsonConvetable
	{
		public string name;
		public System.DateTime since;

		public SinceData() {}
		public SinceData(string n, System.DateTime d)
		{
			name = n;
			since = d;
		}

		/// <summary>
		/// Accepts only an object with a non-empty name and a since string that TimeFormatter can
		/// parse; name may still be set when false is returned.
		/// </summary>
		public bool Parse(JSONObject json)
		{
			if( json.IsObject == false ) {
				return false;
			}
			if( json.GetField( out name, "name" ) == false ) {
				name = null;
			}
			string st;
			if( json.GetField( out st, "since" ) == false ) {
				st = null;
			}
			if( string.IsNullOrEmpty(name) || string.IsNullOrEmpty(st) ) {
				return false;
			}
			if( TimeFormatter.TryParse(st, out since) == false ) {
				return false;
			}

			return true;
		}
		public void Write(JsonTool.Writer writer)
		{
			writer.BeginObject();
			writer.Write<string>( "name", this.name );
			// since is written with DateTime.ToString() but read back with TimeFormatter.TryParse,
			// so the two formats must agree for an entry to survive a round trip.
			writer.Write<string>( "since", this.since.ToString() );
			writer.EndObject();
		}
	}

	public static Dictionary<string, System.DateTime> LoadSpecSince()
	{
		var ret = new Dictionary<string, System.DateTime>();
		string sinceStr = null;
		if( dmCrypt.LoadFromFile("/since", out sinceStr) == false ) {
			// network with empty cache,
			// or cache corruption
			return ret;
		}

		// Any read or parse failure yields an empty map, which the helpers below treat as no
		// cached spec.
		List<SinceData> ds = new List<SinceData>();
		if( JsonTool.ParseList<SinceData>(new JSONObject(sinceStr, -2, false, false), ref ds) == false ) {
			// cache corruption
			return ret;
		}
		if( ds == null ) {
			return ret;
		}
		foreach( var d in ds ) {
			// Add throws on a duplicate name. SaveSpecSince writes from a dictionary, so the files
			// it produces have unique names.
			ret.Add(d.name, d.since);
		}
		return ret;
	}

	public static bool SaveSpecSince(Dictionary<string, System.DateTime> since)
	{
		var writer = new JsonTool.Writer();
		writer.BeginArray();
		foreach( var s in since ) {
			writer.Write(new SinceData(s.Key, s.Value));
		}
		writer.EndArray();

		return dmCrypt.WriteToFile("/since", writer.ToString());
	}

	/// <summary>
	/// Each of these helpers reloads and parses the whole /since file, so calling HasSpecCache and
	/// then GetSpecCache reads it twice.
	/// </summary>
	public static bool HasSpecCache(string name) {
		var since = LoadSpecSince();
		return since.ContainsKey(name);
	}

	public static System.DateTime GetSpecCache(string name) {
		var since = LoadSpecSince();
		if( since.ContainsKey(name) == false ) {
			// A missing name returns a fixed far-past value instead of throwing.
			return new System.DateTime(1900, 1, 1);
		}
		return since[name];
	}

	/// <summary>
	/// Inserts or overwrites this name's entry with the local current time and rewrites the whole
	/// file; the result is whether that write succeeded.
	/// </summary>
	public static bool SetSpecCache(string name) {
		var sincedict = LoadSpecSince();
		if( sincedict.ContainsKey(name) == false ) {
			sincedict.Add(name, System.DateTime.Now);
		}
		else {
			sincedict[name] = System.DateTime.Now;
		}
		return SaveSpecSince(sincedict);
	}

	//
	// Debug
	//
	protected void DebugLog(string msg)
	{
		if( debugLog_ != null ) {
			debugLog_.Append(msg);
			debugLog_.Append("\n");
		}
	}
}
