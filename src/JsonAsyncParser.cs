/*
 * Parses a JSON string on a background thread that the constructor starts. Callers poll isRunning
 * and read json once it turns false; json stays null until the parse completes.
 */
using System.Threading;
using UnityEngine;

public class JsonAsyncParser
{
	Thread thread_;
	string jsonstr_;
	volatile JSONObject json_;

	public JsonAsyncParser(string jsonstr)
	{
		this.jsonstr_ = jsonstr;
		this.thread_ = new Thread(Run);
		this.thread_.Start();
	}

	void Run()
	{
		this.json_ = new JSONObject(this.jsonstr_, -2, false, false);
	}

	public JSONObject json { get { return this.json_; } }

	public bool isRunning { get { return this.thread_.IsAlive; } }
}
