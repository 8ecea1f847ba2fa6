/*
 * Lazily created singleton that posts error messages to the server through Api.CallApi. SendSync
 * starts its own coroutine for each message, while SendPush adds to a queue that is sent one
 * message at a time. The GameObject persists across scene loads, so queued messages keep being
 * sent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//
// send error message to server
//
public class dmSendErrorLog : MonoBehaviour
{
	static dmSendErrorLog instance_;
	Coroutine queueRoutine;
	Queue<string> queue = new Queue<string>();

	public static System.Collections.IEnumerator Send(string message)
	{
        yield return Api.CallApi.Call(new Api.PutLog(Api.PutLog.LogLevel.Error, message));
	}

    public static dmSendErrorLog Instance
	{
		get { return Get(); }
	}

	public static dmSendErrorLog Get()
	{
		if( instance_ == null ) {
			GameObject gameObject = new GameObject("SendErrorLog");
			instance_ = gameObject.AddComponent<dmSendErrorLog>();
			DontDestroyOnLoad( gameObject );
		}
		return instance_;
	}

	public void SendSync(string message)
	{
		StartCoroutine(Send(message));
	}

	public void SendPush(string message)
	{
		// The drain coroutine starts on the first push and never ends. When the queue is empty it
		// checks once a second, so a new push can wait up to a second before sending.
		if( queueRoutine == null ) {
			queueRoutine = StartCoroutine(QueueRoutine());
		}
		queue.Enqueue(message);
	}

	IEnumerator QueueRoutine()
	{
		while( true ) {
			if( queue.Count == 0 ) {
				yield return new WaitForSeconds(1.0f);
				continue;
			}
			string message = queue.Dequeue();
			// Each send finishes before the next message is dequeued, which keeps messages in
			// order.
			yield return Send(message);
		}
	}
}
