/*
 * Declares the contract a character list uses to read per-item data. Apart from position, each
 * member takes one dmCharaListItem and returns a single value for it, such as a stat, a flag, a
 * date, text, an asset name or a sprite.
 */
using System;
using UnityEngine;

namespace Party {
	public interface ICharaListItemProperty {

		/// <summary>
		/// Unlike the other members, position takes no item, so its answer cannot vary from entry
		/// to entry.
		/// </summary>
		dmCharaListPosition position();
		int				dictionary	(dmCharaListItem item);
		int				level		(dmCharaListItem item);
		dmElementData.DivisionType	division	(dmCharaListItem item);
		bool			isSpecialBonus(dmCharaListItem item);
		int				hp			(dmCharaListItem item);
		int				atk			(dmCharaListItem item);
		float			dps			(dmCharaListItem item);
		DateTime		welcomeDate	(dmCharaListItem item);
		string			levelText	(dmCharaListItem item);
		bool			favorite	(dmCharaListItem item);
		bool			newFlag		(dmCharaListItem item);
		string			prefix		(dmCharaListItem item);
		string			bundle		(dmCharaListItem item);
		string			asset		(dmCharaListItem item);
		int				cost		(dmCharaListItem item);
		int				rarity		(dmCharaListItem item);
		string			skillText	(dmCharaListItem item);
		Sprite			divisionSprite(dmCharaListItem item);
		bool			canDetailDialog(dmCharaListItem item);
	}
}
