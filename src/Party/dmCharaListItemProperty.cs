/*
 * Default property set for character-based tiles: each accessor reads the tile's chara at call
 * time. One instance can therefore serve any number of tiles and always reflects each tile's
 * current character. Apart from position, prefix and canDetailDialog, every method dereferences
 * item.chara and needs a tile set up with a character.
 */
using System;
using UnityEngine;

namespace Party {
	public class dmCharaListItemProperty : ICharaListItemProperty {
		public dmCharaListItemProperty() { }

		public dmCharaListPosition position() {
			return dmCharaListPosition.Normal;
		}

		public int dictionary(dmCharaListItem item) {
			return item.chara.dictionary;
		}

		public string asset(dmCharaListItem item) {
			return item.chara.icon_asset_path;
		}

		public int atk(dmCharaListItem item) {
			return item.chara.atk;
		}

		public string bundle(dmCharaListItem item) {
			return item.chara.icon_bundle_path;
		}

		/// <summary>
		/// Missing element data means a cost of 0, which the mana summary displays as empty text.
		/// </summary>
		public int cost(dmCharaListItem item) {
			if (item.chara.elem == null) {
				return 0;
			}
			return item.chara.elem.summonCost;
		}

		public dmElementData.DivisionType division(dmCharaListItem item) {
			return item.chara.division;
		}

		public Sprite divisionSprite(dmCharaListItem item) {
			return dmDivisionData.GetIconSprite(item.chara.division);
		}

		public float dps(dmCharaListItem item) {
			return item.chara.dps;
		}

		public bool favorite(dmCharaListItem item) {
			return item.chara.favFlag;
		}

		public int hp(dmCharaListItem item) {
			return item.chara.maxHp;
		}

		public int level(dmCharaListItem item) {
			return item.chara.level;
		}

		/// <summary>
		/// Example: level 25 of maxLevel 50 gives 25/50. Reaching dmParams.MaxLevel, or being a
		/// boost material at any level, gives MAX.
		/// </summary>
		public string levelText(dmCharaListItem item) {
			dmCharacter chara = item.chara;
			bool ismax = (chara.level == dmParams.MaxLevel);
			if (chara.elem != null && chara.elem.isBoostMaterial) ismax = true;
			// 100:MAXの時はMAXを表示する
			return (ismax == false) ? chara.level.ToString() + "/" + chara.maxLevel.ToString() : "MAX";
		}

		public bool newFlag(dmCharaListItem item) {
			return item.chara.newFlag;
		}

		public string prefix(dmCharaListItem item) {
			return "chara/";
		}

		public int rarity(dmCharaListItem item) {
			return item.chara.rarity;
		}

		/// <summary>
		/// Produces A and P markers with their levels in rich-text color tags. Only the first
		/// passive skill counts, and a character with neither skill gets an empty string.
		/// </summary>
		public string skillText(dmCharaListItem item) {
			string result = string.Empty;
			dmCharacter chara = item.chara;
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
			return item.chara.welcomeDate;
		}

		/// <summary>
		/// The only method that checks for a missing character; it returns false when the tile has
		/// none.
		/// </summary>
		public bool canDetailDialog(dmCharaListItem item) {
			return item.chara != null;
		}

		public bool isSpecialBonus(dmCharaListItem item) {
			return dmPlayer.Instance.isSpecialBonusChara(item.chara.baseElementNo);
		}
	}
}
