/*
 * Shows one active skill's name, ruby, level, skill gauge maximum and explanation. Setup only
 * stores the data and clears the flag. The next Update after that fills the texts once, so Setup
 * can be called right after Instantiate, before Start has run.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Quest
{
	public class dmCharaActiveSkill : MonoBehaviour
	{
		public TextMeshProUGUI NameText;
		public TextMeshProUGUI RubyText;
		public TextMeshProUGUI LevelText;
		public TextMeshProUGUI GaugeText;
		public TextMeshProUGUI ExplainText;
		dmActiveSkillData spec_;
		bool initialized_ = false;
		public void Setup(dmActiveSkillData spec){
			this.spec_= spec;
			this.initialized_ = false;
		}
		void Start(){
		}
		void Update(){
			// Runs once per Setup; a later Setup call clears the flag and refills the texts with
			// the new data.
			if(!this.initialized_ && this.spec_!=null){
				Initialize();
			}
		}
		void Initialize(){
			this.NameText.text = this.spec_.name;
			this.RubyText.text = this.spec_.ruby;
			this.LevelText.text = this.spec_.level.ToString();
			this.GaugeText.text = this.spec_.maxSkillGauge.ToString();
			this.ExplainText.text = this.spec_.formattedExplainText;
			this.initialized_ = true;
		}
	}
}
