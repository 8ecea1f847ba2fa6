/*
 * Header that shows the player's stone and friend point totals, filled once at Start and again
 * each time the required dmBuyStoneReciever reports a finished purchase.
 */
using UnityEngine;
using TMPro;

using Shop;

[RequireComponent(typeof(dmBuyStoneReciever))]
public class dmHeaderParts : MonoBehaviour
{
	public TextMeshProUGUI StoneText;
	public TextMeshProUGUI FriendPointText;
	
    // Start is called before the first frame update
    void Start()
    {
        Setup();
		var reciever = GetComponent<dmBuyStoneReciever>();
		if(reciever != null)
		{
			reciever.onBuyFinishEvent.AddListener(OnBuyFinish);
		}
    }

	private void OnBuyFinish(dmBuyFinishEvent ev)
	{
		Setup();
	}

	private void Setup()
	{
		if(StoneText)
		{
			// The "#,0" format adds group separators, so 12345 shows as 12,345.
			StoneText.text = dmPlayer.Instance.point.stone.ToString("#,0");
		}
		if(FriendPointText)
		{
			FriendPointText.text = dmPlayer.Instance.point.friend.ToString("#,0");
		}
	}
}
