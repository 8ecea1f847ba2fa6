/*
 * Fills one level-up entry with a skill's name, levels, remaining exp and icon.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Quest
{
	public class dmResult1MasterSkillLevelupBox : MonoBehaviour
	{
		public Image iconImage;
		public TextMeshProUGUI nameText;
		public TextMeshProUGUI beforeLevelText;
		public TextMeshProUGUI afterLevelText;
		public TextMeshProUGUI expText;

		public void Setup(dmResult1Dialog.MasterSkillData skill)
		{
			nameText.text = skill.name;
			beforeLevelText.text = skill.beforeLevel.ToString();
            afterLevelText.text = skill.afterLevel.ToString();
            // Exp still needed for the next level; at the level cap afterMaxExp equals afterExp,
            // so it shows 0.
            expText.text = (skill.afterMaxExp - skill.afterExp).ToString();
			
			// The icon is loaded only when the skill has an icon name.
			if(skill.icon != null)
				StartCoroutine(LoadIcon(skill.bundle, skill.icon));
		}

		IEnumerator LoadIcon(string bundle, string icon)
			{
			yield return dmBundleManager.Get().LoadImage("mastericon/", bundle, icon, iconImage);
		}
	}
}
