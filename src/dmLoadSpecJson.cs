/*
 * Extends the spec loader so that, after the base Load finishes, the text is parsed into a
 * caller-supplied object on a worker thread. The coroutine polls once per frame until that thread
 * ends. A parse failure clears data so callers see an empty result.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using UnityEngine;

/// <summary>
/// JSON をパースする dmLoadSpec
/// </summary>
/// <typeparam name="Type">Json データクラス</typeparam>
public class dmLoadSpecJson<Type> : dmLoadSpec
	where Type : JsonTool.IJsonConvetable
{
	Type jsondata_;

	public dmLoadSpecJson(string path, Type data) : base(path)
	{
		jsondata_ = data;
	}

	public Type jsondata { get { return jsondata_; } }

	public override IEnumerator Load()
	{
		yield return base.Load();
		// Skips parsing when there is no text or when any error is recorded on dmPlayer.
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
	/// 独立スレッドで実行するパース処理
	/// </summary>
	void ParseThread()
	{
		var json = new JSONObject(data, -2, false, false);

		var name = Path.GetFileNameWithoutExtension(path);
		// Unwraps a top-level object keyed by the file name, such as {"item": ...} for item.json;
		// otherwise the whole document is parsed.
		if( json.IsObject && json.HasField(name) ) {
			json = json[name];
		}

		if( jsondata.Parse(json) == false ) {
			data_ = string.Empty;
			return;
		}
	}
}
