/*
 * dmOptionDialog finds every instance in the scene and invokes onOptionStart from its Start and
 * onOptionFinish just before destroying itself.
 */
using UnityEngine;
using UnityEngine.Events;

namespace MyRoom
{
	/// <summary>
	/// オプション開始/終了通知レシーバ.
	/// </summary>
	public class dmOptionReceiver : MonoBehaviour
	{
		[System.Serializable]
		public class OnEvent : UnityEvent<dmOptionDialog>
		{
		}
		[SerializeField]
		public OnEvent	onOptionStart = new OnEvent();

		[SerializeField]
		public OnEvent	onOptionFinish = new OnEvent();
	}
}
