/*
 * Tracks trigger conditions and shows their live values as UI labels. dmTriggerTarget bundles the
 * fields that identify one condition and compares them field by field, so it can be used as a key
 * in hashed collections. dmTriggerViewItem gets the same fields through Setup. On each LateUpdate
 * it asks dmQuest for the matching condition value and rebuilds its Text only when the value first
 * appears, changes, or goes missing. It destroys itself once the quest reaches Finish.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using System;

namespace Quest
{
	public class dmTriggerTarget
	{
		/// <summary>
		/// The constructor always overwrites the -1 default. at is the only field that feeds the
		/// hash code.
		/// </summary>
		public int at = -1;
		public dmTrigger trigger;
		public dmTriggerData.Genre genre;
		public dmElementData elem;
		public int objNo;
		public string personality;
		public int optnum;
		public string optstr;

		public dmTriggerTarget(int at, dmTrigger trigger, dmTriggerData.Genre genre, dmElementData elem, int objNo, string personality, int optnum, string optstr)
		{
			this.at = at;
			this.trigger = trigger;
			this.genre = genre;
			this.elem = elem;
			this.objNo = objNo;
			this.personality = personality;
			this.optstr = optstr;
			this.optnum = optnum;
		}

		/// <summary>
		/// Every field must match for equality. elem, personality and optstr count as equal when
		/// both are null, and unequal when only one is. For example, targets that differ only in
		/// optnum (1 vs 2) are unequal but still share a hash code.
		/// </summary>
		public override bool Equals(object obj)
		{
			var other = obj as dmTriggerTarget;
			if (other == null) { return false; }
			if (this.at != other.at) { return false; }
			if (this.trigger != other.trigger) { return false; }
			if (this.genre != other.genre) { return false; }
			if (this.elem != null && other.elem != null)
			{
				if (!this.elem.Equals(other.elem)) { return false; }
			}
			else if (this.elem != null || other.elem != null)
			{
				return false;
			}
			if (this.objNo != other.objNo) { return false; }
			if (this.personality != null && other.personality != null)
			{
				if (!this.personality.Equals(other.personality)) { return false; }
			}
			else if (this.personality != null || other.personality != null)
			{
				return false;
			}
			if (this.optstr != null && other.optstr != null)
			{
				if (!this.optstr.Equals(other.optstr)) { return false; }
			}
			else if (this.optstr != null || other.optstr != null)
			{
				return false;
			}
			if (this.optnum != other.optnum) { return false; }
			
			return true;
		}

		/// <summary>
		/// Typed overload with the same field-by-field rules as Equals(object), without the cast.
		/// </summary>
		public bool Equals(dmTriggerTarget other)
		{
			if (other == null) { return false; }
			if (this.at != other.at) { return false; }
			if (this.trigger != other.trigger) { return false; }
			if (this.genre != other.genre) { return false; }
			if (this.elem != null && other.elem != null)
			{
				if (!this.elem.Equals(other.elem)) { return false; }
			}
			else if (this.elem != null || other.elem != null)
			{
				return false;
			}
			if (this.objNo != other.objNo) { return false; }
			if (this.personality != null && other.personality != null)
			{
				if (!this.personality.Equals(other.personality)) { return false; }
			}
			else if (this.personality != null || other.personality != null)
			{
				return false;
			}
			if (this.optstr != null && other.optstr != null)
			{
				if (!this.optstr.Equals(other.optstr)) { return false; }
			}
			else if (this.optstr != null || other.optstr != null)
			{
				return false;
			}
			if (this.optnum != other.optnum) { return false; }

			return true;
		}

		/// <summary>
		/// Equal targets always share at, so this stays consistent with Equals. Targets with the
		/// same at share a bucket and are then told apart by Equals.
		/// </summary>
		public override int GetHashCode()
		{
			return at.GetHashCode();
		}

		public override string ToString()
		{
			return
				at.ToString() + ":" +
				trigger.ToString() + "/" +
				genre.ToString() + "/" +
				(elem == null ? "(null)" : elem.name) + "/" +
				objNo.ToString() + "/" +
				optnum.ToString() + "/" +
				(optstr == null ? "(null)" : optstr)
			;
		}
	}
	
	public class dmTriggerViewItem : MonoBehaviour
	{
		Text text;
		dmTrigger trigger;
		dmTriggerData.Genre genre;
		dmElementData elem;
		int objNo;
		string personality;
		string optstr;
		int optnum;
		float condvalue = 0f;
		/// <summary>
		/// lost is true while the last draw found no condition, so repeated misses skip the
		/// rebuild.
		/// </summary>
		bool lost;
		bool initialized;

		public dmTriggerViewItem()
		{
		}

		/// <summary>
		/// Clearing initialized forces the next LateUpdate to redraw, even if the value matches the
		/// one shown before.
		/// </summary>
		public void Setup(dmTrigger trigger, dmTriggerData.Genre genre, dmElementData elem, int objNo, string personality, string optstr, int optnum)
		{
			this.trigger = trigger;
			this.genre = genre;
			this.elem = elem;
			this.objNo = objNo;
			this.personality = personality;
			this.optstr = optstr;
			this.optnum = optnum;
			this.initialized = false;
			this.gameObject.SetActive(true);
		}

		void Start()
		{
			this.text = GetComponent<Text>();
			this.condvalue = 0f;
		}

		void LateUpdate()
		{
			// On Finish the item removes itself before querying any condition.
			if (dmQuest.Instance.state == dmQuest.QuestState.Finish)
			{
				Destroy(gameObject);
				return;
			}

			var cond = dmQuest.Instance.GetCondValue(trigger, genre, optnum, elem == null ? 0 : elem.no, objNo, personality, optnum, optstr);
			var condvalue = dmQuest.CondValue.GetFloatValue(dmQuest.Instance, trigger, cond);

			// For example, with initialized set, a value of 3 followed by 3 again returns early,
			// while 3 followed by 4 redraws. A null result followed by another null also returns
			// early.
			if (cond == null && lost)
			{
				return;
			}
			if (cond != null && this.condvalue == condvalue && initialized)
			{
				return;
			}

			// 最初か前回と比べて変わる
			this.condvalue = condvalue;
			initialized = true;

			string text = "";
			bool isglobal;
			string leftbracket;
			string rightbracket;
			float scale = 1f;
			bool isFlag;
			bool extraFlag;

			// The helper returns the base label, whether it is global, and the brackets that wrap
			// the value. scale, isFlag and extraFlag are not used here.
			text = dmTriggerHelper.TranslateJapanease(trigger, out isglobal, out isFlag, out leftbracket, out rightbracket, out scale, out extraFlag);
			if (trigger == dmTrigger.SummonOnlyPersonality || trigger == dmTrigger.SummonNoPersonality)
			{
				text = personality + text;
			}
			if (!isglobal)
			{
				text += "/";
				text += this.GenreJapanease();
			}
			// A found condition shows its value inside the brackets. A missing one shows a dash
			// and sets lost.
			if (cond != null)
			{
				text += leftbracket;
				text += cond.value.ToString();
				text += rightbracket;
				lost = false;
			}
			else
			{
				text += leftbracket;
				text += "-";
				text += rightbracket;
				lost = true;
			}
			this.text.text = text;
		}

		/// <summary>
		/// Side uses optnum: 1 selects one label, above 1 a second, and 0 or below a generic one.
		/// Element, CharaElement and CharaPersonal read elem.name, so elem must be set for those
		/// genres. Character looks the object up live and switches to a fixed label once it is
		/// gone. CharaElement resolves optnum as an element number and falls back to the raw
		/// number. Any genre not listed yields an empty string.
		/// </summary>
		public string GenreJapanease()
		{
			string jp = string.Empty;
			switch (genre)
			{
				case dmTriggerData.Genre.All:
					jp = "";
					break;

				case dmTriggerData.Genre.Side:
					if (optnum > 0)
					{
						if (optnum == 1)
						{
							jp = "味方陣営";
						}
						else
						{
							jp = "敵陣営";
						}
					}
					else
					{
						jp = "陣営";
					}
					break;

				case dmTriggerData.Genre.Element:
					jp = elem.name;
					break;

				case dmTriggerData.Genre.Character:
					{
						var chara = dmQuest.Instance.charaByObjNo(objNo);
						if (chara != null)
						{
							jp = objNo.ToString() + ":" + chara.chara.name;
						}
						else
						{
							jp = "死亡";
						}
						break;
					}

				case dmTriggerData.Genre.CharaElement:
					{
						var into = dmElementDataSet.Get().Find(optnum);
						if (into != null)
						{
							jp = elem.name + "/" + into.name;
						}
						else
						{
							jp = elem.name + "/" + optnum.ToString();
						}
						break;
					}

				case dmTriggerData.Genre.CharaPersonal:
					jp = elem.name + "/" + optstr;
					break;

				case dmTriggerData.Genre.Personality:
					jp = personality;
					break;
			}
			return jp;
		}
	}
}
