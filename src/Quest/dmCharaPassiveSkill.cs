/*
 * Shows one passive skill or drop bonus description: name, ruby, explanation and level. Setup
 * stores the data, and the next Update fills the texts once.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Quest
{
	public class dmCharaPassiveSkill : MonoBehaviour
	{
		public TextMeshProUGUI NameText;
		public TextMeshProUGUI RubyText;
		public TextMeshProUGUI LevelText;
		public TextMeshProUGUI ExplainText;
		public TextMeshProUGUI LevelTitleText;
		dmPassiveSkillDescriptionInterface spec_;
		bool initialized_ = false;
		public void Setup(dmPassiveSkillDescriptionInterface spec){
			this.spec_ = spec;
			this.initialized_ = false;
		}
		void Start(){
		}
		void Update(){
			if(!this.initialized_ && this.spec_!=null){
				Initialize();
			}
		}
		void Initialize(){
			this.NameText.text = this.spec_.name;
			this.RubyText.text = this.spec_.ruby;
			this.ExplainText.text = this.spec_.formattedExplainText;
			// A level of 0 or less hides the optional level title and blanks the level number.
			// LevelText has no null check, so it must be assigned.
			if(this.spec_.level>0){
				if(LevelTitleText!=null){
					LevelTitleText.gameObject.SetActive(true);
				}
				this.LevelText.text = this.spec_.level.ToString();
			}else{
				if(LevelTitleText!=null){
					LevelTitleText.gameObject.SetActive(false);
				}
				this.LevelText.text = string.Empty;
			}
			this.initialized_ = true;
		}
	}
}
