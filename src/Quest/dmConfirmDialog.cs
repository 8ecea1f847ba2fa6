/*
 * Shows a yes/no confirmation dialog. Create stores the message and labels in static fields and
 * instantiates the prefab under the quest UI canvas. Start copies those fields into the texts, so
 * each dialog shows the values from the latest Create made before its Start ran. A null label
 * keeps the prefab's text. Either button sets closed and result, then calls each registered
 * callback in the order it was added.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Quest
{
	public class dmConfirmDialog : MonoBehaviour
	{
		public delegate void Filished(dmConfirmDialog dialog);
		List<Filished> finished = new List<Filished>();
		bool closed_ = false;
		bool result_ = false;
		bool autoclose_ = false;
		public Button yesButton;
		public Button noButton;
		public TextMeshProUGUI message;
		public TextMeshProUGUI yesText;
		public TextMeshProUGUI noText;
		static string Message;
		static string Yes;
		static string No;
		public static dmConfirmDialog Create(string message, string yes=null,string no=null){
			Message = message;
			Yes = yes;
			No = no;
			Canvas canvas = dmQuest.Instance.uiCanvas;
			return Instantiate(dmQuest.Instance.confirmDialogPrefab, canvas.GetComponent<RectTransform>());
		}
		public void SetCallFinished(Filished call){
			this.finished.Add(call);
		}
		public bool closed{
			get{
				return closed_;
			}
		}
		public bool result{
			get{
				return result_;
			}
		}
		public void OnClickYes(){
			closed_ = true;
			result_ = true;
			foreach(Filished call in this.finished){
				call(this);
			}
			// Callbacks run before destruction, so they can still read result and closed, and the
			// dialog is destroyed only after SetAutoClose.
			if(autoclose_){
				Destroy(gameObject);
			}
		}
		public void OnClickNo(){
			closed_ = true;
			result_ = false;
			foreach(Filished call in this.finished){
				call(this);
			}
			if(autoclose_){
				Destroy(gameObject);
			}
		}
		public void SetAutoClose(){
			this.autoclose_ = true;
		}
		// Use this for initialization
		void Start () {
			if(Yes!=null){
				this.yesText.text = Yes;
			}
			if(No!=null){
				this.noText.text = No;
			}
			this.message.text = Message;
		}
		
	}
}
