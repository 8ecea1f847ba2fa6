/*
 * Plays the view sound effect once, when this component starts.
 */
using UnityEngine;
using UnityEngine.UI;

public class dmPlayView : MonoBehaviour
{
	void Start()
	{
		dmSe.Instance.PlayView();
	}
}
