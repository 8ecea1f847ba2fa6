/*
 * Supplies fixed list-entry values for one special entry that has no character record behind it.
 * It uses a fixed icon bundle and asset, level 100, rarity 6 and the first list position. Cost,
 * stats and dictionary are all zero. No method reads the item argument, and the entry never opens
 * a detail dialog.
 */
using System;
using UnityEngine;

namespace Party {
	public class AnriListItemProperty : ICharaListItemProperty {
		public AnriListItemProperty() {

		}

		public dmCharaListPosition position() {
			return dmCharaListPosition.First;
		}

		public string asset(dmCharaListItem item) {
			return "ic_D0000_Anri_0_0";
		}
		
		public int atk(dmCharaListItem item) {
			return 0;
		}

		public string bundle(dmCharaListItem item) {
			return "d0000_anri_0/ic_d0000_anri_0_0.bundle";
		}

		public int cost(dmCharaListItem item) {
			return 0;
		}

		public int dictionary(dmCharaListItem item) {
			return 0;
		}

		public dmElementData.DivisionType division(dmCharaListItem item) {
			return dmElementData.DivisionType.Void;
		}

		public Sprite divisionSprite(dmCharaListItem item) {
			return null;
		}

		public float dps(dmCharaListItem item) {
			return 0;
		}

		public bool favorite(dmCharaListItem item) {
			// Favorite is not stored per entry here; it is true exactly when the player's global
			// favorite value is 0.
			return (dmPlayer.Instance.favorite == 0 ? true : false);
		}

		public int hp(dmCharaListItem item) {
			return 0;
		}

		public int level(dmCharaListItem item) {
			return 100;
		}

		public string levelText(dmCharaListItem item) {
			// An empty level text makes the list item blank both its Lv label and its value.
			return string.Empty;
		}

		public bool newFlag(dmCharaListItem item) {
			return false;
		}

		public string prefix(dmCharaListItem item) {
			return "chara/";
		}

		public int rarity(dmCharaListItem item) {
			return 6;
		}

		public string skillText(dmCharaListItem item) {
			return string.Empty;
		}

		public DateTime welcomeDate(dmCharaListItem item) {
			return DateTime.MinValue;
		}

		public bool canDetailDialog(dmCharaListItem item) {
			return false;
		}

		public bool isSpecialBonus(dmCharaListItem item) {
            return false;
        }
	}
}
