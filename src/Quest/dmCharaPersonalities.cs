/*
 * Joins the personality strings with "/" into one label; {a, b} becomes "a/b", and a null or empty
 * set gives an empty label. HashSet order is not guaranteed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Quest
{
	public class dmCharaPersonalities : MonoBehaviour
	{
		public TextMeshProUGUI PersonalitiesText;
		public void Setup(HashSet<string> personalities){
			string str = string.Empty;
			if(personalities!=null){
				foreach(string p in personalities){
					if(str!=string.Empty){
						str += "/";
					}
					str += p;
				}
			}
			this.PersonalitiesText.text = str;
		}
	}
}
