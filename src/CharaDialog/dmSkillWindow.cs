/*
 * Builds the skill panel for a character: Setup stores the character, and the first Update after
 * it fills the personality line and adds child entries under this panel. The entries come in this
 * order: the active skill, the displayable passive skills, then bonus descriptions supplied by the
 * player data.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;


namespace CharaDialog
{
	public class dmSkillWindow : MonoBehaviour
	{
		[SerializeField] public TextMeshProUGUI PersonalitiesText;
		[SerializeField] public dmActiveSkill ActiveSkillPrefab;
		[SerializeField] public dmPassiveSkill PassiveSkillPrefab;

		private dmCharacter chara_;
		private bool initialized_ = false;


		public void Setup(dmCharacter chara)
		{
			chara_ = chara;
			initialized_ = false;
		}

		void Start()
		{
		}

		void Update()
		{
			if(!initialized_ && chara_ != null) {
				Initialize();
			}
		}

		private void Initialize()
		{
			string personality = string.Empty;
			if (chara_.personalities != null) {
				// Joins the personalities with slashes; for example, two entries A and B give
				// "A/B", and a null list leaves the text empty.
				foreach (string pasonery in chara_.personalities) {
					if (personality != string.Empty) {
						personality += "/";
					}
					personality += pasonery;
				}
			}
			PersonalitiesText.text = personality;

			RectTransform parent = GetComponent<RectTransform>();
			// アクティブスキル生成
			if (chara_.activeSkill != null) {
				dmActiveSkill skill = Instantiate<dmActiveSkill>(ActiveSkillPrefab, parent);
				skill.Setup(chara_.activeSkill);
			}
			// パッシブスキル生成
			if (chara_.passiveSkillCount > 0) {
				for (int i = 0; i < chara_.passiveSkillCount; ++i) {
					// Passive skills whose display flag is false get no entry.
					if (!chara_.passiveSkill(i).display) {
						continue;
					}
					dmPassiveSkill passive = Instantiate<dmPassiveSkill>(PassiveSkillPrefab, parent);
					passive.Setup(chara_.passiveSkill(i));
				}
			}
			// ボーナススキル生成
			List<dmPassiveSkillDescriptionInterface> bonuslist = new List<dmPassiveSkillDescriptionInterface>();
			// The player data adds bonus descriptions for this element into the list, and each one
			// becomes an entry of the passive skill prefab.
			dmPlayer.Instance.SetupSkillDescription(chara_.elem, bonuslist);
			foreach (dmPassiveSkillDescriptionInterface bonus in bonuslist) {
				dmPassiveSkill passive = Instantiate<dmPassiveSkill>(PassiveSkillPrefab, parent);
				passive.Setup(bonus);
			}

			initialized_ = true;
		}
	}
}
