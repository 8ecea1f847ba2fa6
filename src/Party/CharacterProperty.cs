/*
 * Adapts one character record to the list-item property interface, so a tile can show that
 * character through the property-based setup path. Setup stores the character. Each accessor then
 * reads that stored record and ignores the item argument. Only position, prefix and
 * canDetailDialog leave it untouched, so Setup must run before any other method is called.
 */
using System;
using UnityEngine;

namespace Party {
	public class CharacterProperty : ICharaListItemProperty {
		private dmCharacter chara;

		public CharacterProperty() {

		}

		public void Setup(dmCharacter chara) {
			this.chara = chara;
		}

		public string asset(dmCharaListItem item) {
			return chara.icon_asset_path;
		}

		public int atk(dmCharaListItem item) {
			return chara.atk;
		}

		public string bundle(dmCharaListItem item) {
			return chara.icon_bundle_path;
		}

		public int cost(dmCharaListItem item) {
			// A character without element data costs 0, which the mana summary shows as empty
			// text.
			if (chara.elem == null) {
				return 0;
			}
			return chara.elem.summonCost;
		}

		public int dictionary(dmCharaListItem item) {
			return chara.dictionary;
		}

		public dmElementData.DivisionType division(dmCharaListItem item) {
			return chara.division;
		}

		public Sprite divisionSprite(dmCharaListItem item) {
			return dmDivisionData.GetIconSprite(chara.division);
		}

		public float dps(dmCharaListItem item) {
			return chara.dps;
		}

		public bool favorite(dmCharaListItem item) {
			return chara.favFlag;
		}

		public int hp(dmCharaListItem item) {
			return chara.maxHp;
		}

		public int level(dmCharaListItem item) {
			return chara.level;
		}

		public string levelText(dmCharaListItem item) {
			// Example: level 40 with maxLevel 60 gives 40/60. Reaching dmParams.MaxLevel, or being
			// a boost material at any level, gives MAX.
			bool ismax = (chara.level == dmParams.MaxLevel);
			if (chara.elem != null && chara.elem.isBoostMaterial) ismax = true;
			// 100:MAXの時はMAXを表示する
			return (ismax == false) ? chara.level.ToString() + "/" + chara.maxLevel.ToString() : "MAX";
		}

		public bool newFlag(dmCharaListItem item) {
			return chara.newFlag;
		}

		public dmCharaListPosition position() {
			return dmCharaListPosition.Normal;
		}

		public string prefix(dmCharaListItem item) {
			return "chara/";
		}

		public int rarity(dmCharaListItem item) {
			return chara.rarity;
		}

		public string skillText(dmCharaListItem item) {
			// Builds rich text such as A3 / P2, with the letters and the levels in separate color
			// tags. Only the first passive skill's level is shown. With neither skill the result
			// is empty.
			string result = string.Empty;
			if (chara.activeSkill != null) {
				result = "<color=#FFFFFF>A</color><color=#FFBE33FF>" + chara.activeSkill.level.ToString() + "</color>";
			}
			if (chara.passiveSkillCount > 0) {
				if (result.Length > 0) {
					result += "<color=#FFFFFF> / P</color><color=#FFBE33FF>" + chara.passiveSkill(0).level.ToString() + "</color>";
				}
				else {
					result += "<color=#FFFFFF>P</color><color=#FFBE33FF>" + chara.passiveSkill(0).level.ToString() + "</color>";
				}
			}
			return result;
		}

		public DateTime welcomeDate(dmCharaListItem item) {
			return chara.welcomeDate;
		}

		public bool canDetailDialog(dmCharaListItem item) {
			return true;
		}

		public bool isSpecialBonus(dmCharaListItem item) {
			// Looks the character up by its base element number, not by the character itself.
			return dmPlayer.Instance.isSpecialBonusChara(chara.baseElementNo);
		}
	}
}
