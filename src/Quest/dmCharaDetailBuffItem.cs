/*
 * Shows one buff row for a character: its summary, its remainText result and its icon. Start
 * blanks the row and hides the icon. After Setup, the first Update fills the texts and starts a
 * coroutine that loads the icon from the effect bufficon bundle. The icon is shown only if the
 * load reports success; otherwise the bundle's asset names and types are logged, or a load failure
 * is logged if the bundle is missing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Quest
{
	public class dmCharaDetailBuffItem : MonoBehaviour
	{
		public Image IconImage;
		public TextMeshProUGUI ExplainText;
		public TextMeshProUGUI RemainText;
		dmQuestChara chara_;
		dmBuff buff_;
		bool initialized_ = false;
		public void Setup(dmQuestChara chara, dmBuff buff){
			this.chara_ = chara;
			this.buff_ = buff;
			this.initialized_ = false;
		}
		void Start(){
			this.IconImage.gameObject.SetActive(false);
			this.ExplainText.text = string.Empty;
			this.RemainText.text = string.Empty;
		}
		void Update(){
			// Both the character and the buff must be set, because remainText needs the
			// character's quest.
			if(!this.initialized_ && this.chara_!=null && this.buff_!=null){
				Initialize();
			}
		}
		void Initialize(){
			// The icon stays hidden until the asynchronous load reports success.
			this.IconImage.gameObject.SetActive(false);
			this.ExplainText.text = this.buff_.summary;
			this.RemainText.text = this.buff_.remainText(chara_.quest,chara_);
			StartCoroutine(LoadIconImage());
			this.initialized_ = true;
		}
		IEnumerator LoadIconImage(){
			yield return dmBundleManager.Get().LoadImage("effect/","bufficon", this.buff_.spec.icon, this.IconImage, (result,message)=>{
				if(result){
					this.IconImage.gameObject.SetActive(true);
				}else{
					AssetBundle b = dmBundleManager.Get().GetBundle("effect/","bufficon");
					if(b!=null){
						// On failure every asset in the bundle is loaded and logged as
						// "name:type".
						foreach(string name in b.GetAllAssetNames()){
							UnityEngine.Object prefab = b.LoadAsset(name);
							dmDebug.Log(prefab.name+":"+prefab.GetType().Name);
						}
					}else{
						dmDebug.Log("LOAD ASSETBUNDLE FAILED: => effect//bufficon");
					}
				}
			});
		}
	}
}
