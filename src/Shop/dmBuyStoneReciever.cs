using UnityEngine;

#if UNITY_IOS
using UnityEngine.Purchasing;
#endif

namespace Shop
{
	public class dmBuyStoneReciever : MonoBehaviour
	{
		[System.Serializable]
		public class OnBuyStartEvent : UnityEngine.Events.UnityEvent<dmBuyStartEvent>
		{
		}

		[System.Serializable]
		public class OnBuyFinishEvent : UnityEngine.Events.UnityEvent<dmBuyFinishEvent>
		{
		}


		public OnBuyStartEvent onBuyStartEvent = new OnBuyStartEvent();
		public OnBuyFinishEvent onBuyFinishEvent = new OnBuyFinishEvent();
	}

	[System.Serializable]
	public class dmBuyStartEvent
	{
	}

	[System.Serializable]
	public class dmBuyFinishEvent
	{
	}
}
