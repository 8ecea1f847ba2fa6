/*
 * At Start, hooks a sibling Button's click to one of two tap sounds, chosen by tap2. The public
 * methods can also be wired up by hand.
 */
using UnityEngine;
using UnityEngine.UI;

public class dmPlayTap : MonoBehaviour
{
	public bool tap2;
	void Start()
	{
		var button = this.GetComponent<Button>();
		if( button != null ) {
			if( tap2 ) {
				button.onClick.AddListener(PlayTap2);
			}
			else {
				button.onClick.AddListener(PlayTap);
			}
		}
	}

	public void PlayTap()
	{
		dmSe.Instance.PlayTap1();
	}

	public void PlayTap2()
	{
		dmSe.Instance.PlayTap2();
	}
}
