/*
 * Loads a spec that the server sends as changes on top of the cache. The constructor starts a
 * thread that parses the cached copy into the target object, and Load waits for that thread before
 * making its request. The from query is sent only when the cache parse succeeded. The response is
 * then parsed into the same object, and on success the object itself is written to the cache and
 * the timestamp refreshed. The base SaveCache is replaced with a no-op, so the raw response text
 * is never stored.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// JSON をパースする dmLoadSpec
/// ただしサーバの差分配信前提なのでキャッシュ読み込みを先にスレッドで先に読みこみを済ませるようになっている
/// </summary>
/// <typeparam name="Type">Json データクラス</typeparam>
public class dmLoadSpecJsonPatch<Type> : dmLoadSpec
	where Type : JsonTool.IJsonConvetable
{
	Thread cacheLoader;
	Type jsondata_;
	string name_;
	public dmLoadSpecJsonPatch(string path, Type data) : base(path)
	{
		jsondata_ = data;
		name_ = Path.GetFileNameWithoutExtension(path);
		// No thread starts when no timestamp exists. ParseCache writes data_ and usecache_, so
		// nothing may read those until it has finished.
		if( dmLoadSpec.HasSpecCache(name_) ) {
			cacheLoader = new Thread(ParseCache);
			cacheLoader.Start();
		}
	}

	public Type jsondata { get { return jsondata_; } }

	public override IEnumerator Load()
	{
		// Waiting here keeps base.Load from reading usecache or data while ParseCache is still
		// writing them.
		if( cacheLoader != null ) {
			while( cacheLoader.IsAlive ) {
				yield return null;
			}
			cacheLoader = null;
		}

		yield return base.Load();
		// On a 304 or an empty reply, the base loads the cached text back into data, so
		// ParseThread parses the cache a second time.
		if( data.Length == 0 || dmPlayer.Instance.error != dmPlayer.Error.None ) {
			yield break;
		}

		var t = new Thread(ParseThread);
		t.Start();
		while( t.IsAlive ) {
			yield return null;
		}
	}

	/// <summary>
	/// キャッシュを読み込んでパースし、成功すればキャッシュ使用とする
	/// </summary>
	void ParseCache()
	{
		if( LoadCache(name_) ) {
			if( jsondata.Parse(new JSONObject(data_, -2, false, false)) ) {
				// The usecache value set here decides in GetRequest whether a from query is sent;
				// a cache that fails to parse forces a full download.
				usecache_ = true;
			}
			else {
				usecache_ = false;
			}
		}
	}

	/// <summary>
	/// 独立スレッドで実行するパース処理
	/// </summary>
	void ParseThread()
	{
		var json = new JSONObject(data, -2, false, false);

		if( json.IsObject && json.HasField(name_) ) {
			json = json[name_];
		}

		if( json.IsArray == false && json.IsObject == false ) {
			data_ = string.Empty; // invalid json string
			return;
		}

		// An empty array or object means no changes, so the object and the cache are left as they
		// are.
		if( json.Count > 0 ) {
			if( jsondata.Parse(json) == false ) {
				data_ = string.Empty; // invalid json string
			}
			else { // success
				// The timestamp is refreshed only after the merged object has been written.
				if( dmCrypt.WriteToFile("/spec/" + name_, jsondata) ) {
					dmLoadSpec.SetSpecCache(name_);
				}
			}
		}
	}

	protected override UnityWebRequest GetRequest(string name)
	{
		string since_query = string.Empty;
		// Unlike the base, a timestamp alone is not enough here; the cache must also have parsed.
		if( usecache && dmLoadSpec.HasSpecCache(name) ) {
			var since_date = dmLoadSpec.GetSpecCache(name).AddHours(-1);
			since_query = "&from=" + TimeFormatter.QueryDateTime( since_date );
		}
		string now = "?tick=" + System.DateTime.Now.Ticks.ToString();
		UnityWebRequest www = UnityWebRequest.Get(Config.Get().networkConfig.specURL + path + now + since_query);

		return www;
	}

	protected override bool SaveCache(string name)
	{
		// Always returns true without writing, because ParseThread saves the parsed object
		// instead. As a result, the base RetrySequence reports success whenever its request
		// succeeds.
		return true;
	}
}
