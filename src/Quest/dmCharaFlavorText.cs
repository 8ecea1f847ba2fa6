/*
 * Shows one flavor text line. Start is a coroutine that waits frame by frame until Setup supplies
 * a non-null message, then sets the text and optionally aligns it bottom-right.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Quest
{
	public class dmCharaFlavorText : MonoBehaviour
	{
		public TextMeshProUGUI message;
		string message_;
		bool rightAlign_;
		public void Setup(string message,bool rightAlign = false){
			this.message_ = message;
			this.rightAlign_ = rightAlign;
		}
		IEnumerator Start(){
			while(this.message_ == null){
				yield return null;
			}
			this.message.text = this.message_;
			if(this.rightAlign_){
				this.message.alignment = TextAlignmentOptions.BottomRight;
			}
		}
	}
}
