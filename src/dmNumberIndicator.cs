/*
 * Badge that shows a number or a text and hides its GameObject when there is nothing to show.
 */
using UnityEngine;

public class dmNumberIndicator : MonoBehaviour
{
	public TMPro.TextMeshProUGUI NumberText;

	public void Setup(int number)
	{
		// Zero and negative numbers hide the badge, and values above 99 show as 99, so 150
		// displays "99".
		if( number > 0 ) {
			if( number > 99 ) {
				number = 99;
			}
			NumberText.text = number.ToString();
			gameObject.SetActive(true);
		}
		else {
			gameObject.SetActive(false);
		}
	}

	public void Setup(string text)
	{
		// An empty string still shows the badge; only null hides it.
		if( text != null ) {
			NumberText.text = text;
			gameObject.SetActive(true);
		}
		else {
			gameObject.SetActive(false);
		}
	}
}
