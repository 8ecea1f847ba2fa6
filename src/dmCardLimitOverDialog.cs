/*
 * Warns that owned characters exceed the player's capacity in one or more categories and offers
 * ways out. Setup counts the player's characters by element type and shows a warning line only for
 * each category over its limit. The enhance, sell and expand buttons each load another scene.
 * Every button ends in Close, which disables input, removes the dialog and fires onClose with
 * whether a scene change was started.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using TMPro;

public class dmCardLimitOverDialog : MonoBehaviour {

	[System.Serializable]
	public class OnCloseEvent : UnityEvent<bool>{}

	public OnCloseEvent onClose = new OnCloseEvent();

    public TextMeshProUGUI EmergencyDaemonText;
    public TextMeshProUGUI EmergencyMonsterText;
    public TextMeshProUGUI EmergencyGimmickText;
	public Button PowerupButton;
	public Button SellButton;
	public Button ExpandButton;
	public Button CloseButton;

	int daemonNumber = 0;
	int monsterNumber = 0;
	int gimmickNumber = 0;

	/// <summary>
	/// The counters start at zero from their initialisers and CalcNumber only adds to them, so
	/// Setup expects a fresh dialog. Example: 105 daemons against a limit of 100 shows (105/100).
	/// </summary>
	public void Setup(dmPlayerExpandData expand){
		CalcNumber();

		if (daemonNumber > expand.daemon){
			EmergencyDaemonText.text = "魔人所持上限をオーバーしています(" + daemonNumber.ToString() + "/" + expand.daemon.ToString() + ")";
		}	
		else{
			EmergencyDaemonText.gameObject.SetActive(false);
		}

		if (monsterNumber > expand.monster){
			EmergencyMonsterText.text = "モンスター所持上限をオーバーしています(" + monsterNumber.ToString() + "/" + expand.monster.ToString() + ")";
		}	
		else{
			EmergencyMonsterText.gameObject.SetActive(false);
		}

		if (gimmickNumber > expand.gimmick){
			EmergencyGimmickText.text = "ギミック所持上限をオーバーしています(" + gimmickNumber.ToString() + "/" + expand.gimmick.ToString() + ")";
		}	
		else{
			EmergencyGimmickText.gameObject.SetActive(false);
		}		
	}
	
	private void Start ()
	{
		PowerupButton.onClick.AddListener(OnClickPowerup);
		SellButton.onClick.AddListener(OnClickSell);
		ExpandButton.onClick.AddListener(OnClickExpand);
		CloseButton.onClick.AddListener(OnClickClose);
	}

	void OnClickPowerup(){
		dmSceneController.Instance.LoadScene(new dmOrganizationTopSetting());
		Close(true);
	}

	void OnClickSell(){
		dmSceneController.Instance.LoadScene(new Atelier.dmAlchemySetting());
		Close(true);
	}

	void OnClickExpand(){
		dmSceneController.Instance.LoadScene(new Shop.dmShopSetting());
		Close(true);
	}

	void OnClickClose(){
		Close(false);
	}

	void Close(bool changeScene){
		PowerupButton.interactable = false;
		SellButton.interactable = false;
		ExpandButton.interactable = false;
		CloseButton.interactable = false;

		// With an Animator, the close animation gets 0.3 seconds before destruction. onClose still
		// runs in this frame because Destroy is deferred.
		var anim = GetComponent<Animator>();
		if (anim != null){
			anim.SetTrigger("window_close");
			GameObject.Destroy(gameObject, 0.3f);
		}
		else{
			GameObject.Destroy(gameObject);
		}
		
		onClose.Invoke(changeScene);
	}

	void CalcNumber(){
		foreach(var unit in dmPlayer.Instance.characters){
			switch(unit.Value.elem.type){
			 	// Circle counts toward the monster limit; other types are not counted.
			 	case dmElementData.ElementType.Daemon: daemonNumber++; break;
				case dmElementData.ElementType.Circle: 
				case dmElementData.ElementType.Monster: monsterNumber++; break;
				case dmElementData.ElementType.Gimmick: gimmickNumber++; break;
			}
		}
	}
}
