/*
 * Shows one passive skill entry: Setup stores the description, and the first Update after it
 * copies the name, reading and explanation to the labels. A positive level is shown with its
 * optional title; otherwise the level is blank and the title is hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;


namespace CharaDialog
{
	public class dmPassiveSkill : MonoBehaviour
	{
		[SerializeField] public TextMeshProUGUI NameText;
		[SerializeField] public TextMeshProUGUI RubyText;
		[SerializeField] public TextMeshProUGUI LevelText;
		[SerializeField] public TextMeshProUGUI ExplainText;
		[SerializeField] public TextMeshProUGUI LevelTitleText;

		private dmPassiveSkillDescriptionInterface spec_;
		private bool initialized_ = false;

		public void Setup(dmPassiveSkillDescriptionInterface spec)
		{
			spec_ = spec;
			initialized_ = false;
		}

		void Update()
		{
			if(!initialized_ && spec_ != null) {
				Initialize();
			}
		}

		private void Initialize()
		{
			NameText.text = spec_.name;
			RubyText.text = spec_.ruby;
			ExplainText.text = spec_.formattedExplainText;
			if (spec_.level > 0) {
				// The level title label is optional in the prefab, so it is touched only when
				// assigned.
				if (LevelTitleText != null) {
					LevelTitleText.gameObject.SetActive(true);
				}
				LevelText.text = spec_.level.ToString();
			}
			else {
				if (LevelTitleText != null) {
					LevelTitleText.gameObject.SetActive(false);
				}
				LevelText.text = string.Empty;
			}
			initialized_ = true;
		}
	}
}
