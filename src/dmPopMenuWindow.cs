/*
 * Runs the callback from SetOnCall each time this window is disabled, which includes when it is
 * destroyed.
 */
using UnityEngine;
using System;

public class dmPopMenuWindow : MonoBehaviour
{
	private Action call_;

	public void SetOnCall(Action call)
	{
		call_ = call;
	}

	void OnDisable()
	{
		if(call_ != null)
		{
			call_();
		}
	}
}
