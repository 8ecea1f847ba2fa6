/*
 * Persistent object that cancels all scheduled local notifications on each pause change. On pause
 * it then schedules one for the moment stamina is fully recovered.
 */
using UnityEngine;
using System;

public class dmNotificationStaminaRecoverAll : MonoBehaviour
{
	// Start is called before the first frame update
	void Start()
    {
		DontDestroyOnLoad(this.gameObject);
    }

	void OnApplicationPause(bool pause)
	{
		if(!UniLocalNotification.IsLocalNotificationInitialized) return;

		UniLocalNotification.CancelAll();

		if(pause)
		{
			var date = DateTime.Now;
			var stamina = dmPlayer.Instance.stamina;
			if(stamina.recoverAll != null && stamina.recoverAll > date)
			{
				// Rounds up, so 90.2 seconds left schedules the notice at 91 seconds.
				var wait = Mathf.CeilToInt((float)(stamina.recoverAll.Value - date).TotalSeconds);

				UniLocalNotification.Register(wait, "魔王さま！スタミナが全回復しましたよ！", string.Empty);
			}
		}
	}
}
