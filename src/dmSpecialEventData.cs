/*
 * Holds one special event's master record and converts it to and from JSON; the nested option,
 * bonus skill and drop bonus types each parse and write their own object through the same JsonTool
 * interface. The top-level Parse reads into temporaries and assigns fields only after every part
 * has succeeded, so a rejected record leaves the previous values in place. CalcBonusDrop sums the
 * matching drop bonuses for one reward. SetupSkillDescription adds the bonus skills and drop
 * bonuses for one character element to a description list.
 */
using System.Collections.Generic;

/// <summary>
/// スペシャルイベント1件のマスターデータ（specialeventset の1要素）。
/// specialModel でクエスト（dmQuestBaseData.specialModel）や開催情報（dmSpecialOpenData）と結びつく。
/// </summary>
public class dmSpecialEventData : JsonTool.IJsonConvetable
{
	// イベント名
	public string name { get; private set; }

	// イベントの識別子
	public string specialModel { get; private set; }

	// 報酬画面（"mission", "itemlize", "SPitemlize" またはシーン名）
	public string rewardScene { get; private set; }

	// 交換画面の演出（無ければ null）
	public dmItemlizeOption itemlizeOption { get; private set; }

	// ボーナススキル（対象キャラがクエストで得るパッシブスキル）
	private List<dmBonusSkill> bonusSkills_ = new List<dmBonusSkill>();
	/// <summary>
	/// Parse swaps in a new list rather than filling this one, so an enumerable taken before a
	/// reparse keeps showing the old entries.
	/// </summary>
	public IEnumerable<dmBonusSkill> bonusSkills { get { return bonusSkills_; } }

	// ドロップボーナス（対象キャラを編成・召喚するとドロップが増える）
	private List<dmDropBonus> dropBonus_ = new List<dmDropBonus>();
	public IEnumerable<dmDropBonus> dropBonus { get { return dropBonus_; } }

	/// <summary>
	/// Leaves specialModel and name null until Parse fills them.
	/// </summary>
	public dmSpecialEventData() {}

	// マスターに無いイベントを作る（アルバム用）
	public dmSpecialEventData(string specialModel, string name)
	{
		// An event built here has no reward scene, option or bonuses, so CalcBonusDrop returns 0
		// and SetupSkillDescription adds nothing.
		this.specialModel = specialModel;
		this.name = name;
	}

#region 交換画面の演出
	public class dmItemlizeOption : JsonTool.IJsonConvetable
	{
		// キャラ画像と背景（アセット名）
		public string chara;
		public string bg;
		// BGM（無ければ null）
		public dmResourceData bgm;

		public bool Parse(JSONObject json)
		{
			if (!json.IsObject) return JsonTool.Log("itemlizeOption must be object", false);
			// chara and bg are required; a missing one rejects the whole option.
			if (!json.GetField(ref chara, "chara")) return JsonTool.Log("not found: itemlizeOption.chara", false);
			if (!json.GetField(ref bg, "bg")) return JsonTool.Log("not found: itemlizeOption.bg", false);
			// Reset first so a reparse without bgm does not keep the old value. A missing bgm, or
			// one that is not valid resource JSON, quietly stays null, but valid resource JSON
			// that then fails to parse rejects the option.
			bgm = null;
			if (json.HasField("bgm") && dmResourceData.IsValidResourceJson(json["bgm"]))
			{
				bgm = new dmResourceData();
				if (!bgm.Parse(json["bgm"], "bgm/", null)) return JsonTool.Log("format broken: itemlizeOption.bgm", false);
			}
			return true;
		}
		public void Write(JsonTool.Writer writer)
		{
			writer.BeginObject();
			writer.Write("chara", chara);
			writer.Write("bg", bg);
			// Omitted when null, which Parse reads back as null.
			if (bgm != null) writer.Write("bgm", bgm);
			writer.EndObject();
		}
	}
#endregion

#region ボーナススキル
	public class dmBonusSkill : JsonTool.IJsonConvetable
	{
		// 対象キャラの基本属性番号
		public int elementNo;
		public dmPassiveSkillData passiveSkill;

		public bool Parse(JSONObject json)
		{
			if (!json.IsObject) return JsonTool.Log("bonusSkill must be object", false);
			if (!json.GetField(ref elementNo, "elementNo")) return JsonTool.Log("not found: bonusSkill.elementNo", false);
			if (!json.HasField("passiveSkill")) return JsonTool.Log("not found: bonusSkill.passiveSkill", false);
			passiveSkill = new dmPassiveSkillData();
			// passiveSkill is required, unlike bgm in the option.
			if (!passiveSkill.Parse(json["passiveSkill"])) return JsonTool.Log("format broken: bonusSkill.passiveSkill", false);
			return true;
		}
		public void Write(JsonTool.Writer writer)
		{
			writer.BeginObject();
			writer.Write("elementNo", elementNo);
			writer.Write("passiveSkill", passiveSkill);
			writer.EndObject();
		}
	}
#endregion

#region ドロップボーナス
	public class dmDropBonus : JsonTool.IJsonConvetable, dmPassiveSkillDescriptionInterface
	{
		// 対象キャラの基本属性番号
		public int elementNo;
		// 対象アイテム番号（空なら全アイテム）
		public HashSet<int> items = new HashSet<int>();
		// 編成しているときの追加数
		public int setBonus;
		// 召喚したときの追加数（編成分の代わり）
		public int useBonus;

		// 説明欄の表示
		public string name { get; private set; }
		public string ruby { get; private set; }
		public int level { get; private set; }
		public string explain { get; private set; }

		// 説明文：{0} は編成時、{1} は召喚時の追加数
		public string formattedExplainText {
			get {
				if (explain == null) return string.Empty;
				// For example, explain "編成+{0} 召喚+{1}" with setBonus 1 and useBonus 2 gives "編成+1
				// 召喚+2". Parse stores an empty string when explain is absent.
				return explain.Replace("{0}", setBonus.ToString()).Replace("{1}", useBonus.ToString());
			}
		}

		// この報酬が対象か
		public bool IsTarget(dmRewardData reward)
		{
			// Only Item rewards qualify; an empty items set matches every item number, while items
			// {5} matches reward no 5 but not 6.
			if (reward == null || reward.genre != dmRewardData.Genre.Item) return false;
			return items.Count == 0 || items.Contains(reward.no);
		}

		// このボーナスでの追加数
		public int CalcBonus(HashSet<int> useCharacters, HashSet<int> setCharacters, int useFriendCharacter, int setFriendCharacter)
		{
			// useBonus replaces setBonus rather than adding to it: if element 7 is both summoned
			// and in the party, only useBonus is returned. Null sets count as empty, and the
			// friend slots are compared as plain element numbers.
			bool used = (useCharacters != null && useCharacters.Contains(elementNo)) || useFriendCharacter == elementNo;
			if (used) return useBonus;
			bool set = (setCharacters != null && setCharacters.Contains(elementNo)) || setFriendCharacter == elementNo;
			if (set) return setBonus;
			return 0;
		}

		public bool Parse(JSONObject json)
		{
			if (!json.IsObject) return JsonTool.Log("dropBonus must be object", false);
			if (!json.GetField(ref elementNo, "elementNo")) return JsonTool.Log("not found: dropBonus.elementNo", false);
			// A fresh set is built so that a reparse does not mix in old numbers; duplicate
			// numbers in the JSON collapse into one entry.
			items = new HashSet<int>();
			if (json.HasField("items"))
			{
				var list = new List<int>();
				if (!JsonTool.ParseList(json["items"], ref list)) return JsonTool.Log("format broken: dropBonus.items", false);
				items.UnionWith(list);
			}
			// Absent bonuses default to 0, but a field that is present and unreadable rejects the
			// bonus.
			setBonus = 0;
			useBonus = 0;
			if (json.HasField("setBonus") && !json.GetField(ref setBonus, "setBonus")) return JsonTool.Log("format broken: dropBonus.setBonus", false);
			if (json.HasField("useBonus") && !json.GetField(ref useBonus, "useBonus")) return JsonTool.Log("format broken: dropBonus.useBonus", false);

			// name is required; ruby and explain default to empty and level to 0. These four are
			// assigned together at the end, but elementNo, items and the bonuses are already set
			// by this point.
			string tmp_name = null;
			string tmp_ruby = string.Empty;
			string tmp_explain = string.Empty;
			int tmp_level = 0;
			if (!json.GetField(ref tmp_name, "name")) return JsonTool.Log("not found: dropBonus.name", false);
			if (json.HasField("ruby") && !json.GetField(ref tmp_ruby, "ruby")) return JsonTool.Log("format broken: dropBonus.ruby", false);
			if (json.HasField("explain") && !json.GetField(ref tmp_explain, "explain")) return JsonTool.Log("format broken: dropBonus.explain", false);
			if (json.HasField("level") && !json.GetField(ref tmp_level, "level")) return JsonTool.Log("format broken: dropBonus.level", false);
			name = tmp_name;
			ruby = tmp_ruby;
			explain = tmp_explain;
			level = tmp_level;
			return true;
		}
		public void Write(JsonTool.Writer writer)
		{
			writer.BeginObject();
			writer.Write("elementNo", elementNo);
			// Every field is written, including an empty items set, so Parse reads the same values
			// back.
			writer.Write("items", items);
			writer.Write("setBonus", setBonus);
			writer.Write("useBonus", useBonus);
			writer.Write("name", name);
			writer.Write("ruby", ruby);
			writer.Write("explain", explain);
			writer.Write("level", level);
			writer.EndObject();
		}
	}
#endregion

	// ドロップ1件に付く追加数（対象ボーナスの合計）
	public int CalcBonusDrop(dmRewardData drop, HashSet<int> useCharacters, HashSet<int> setCharacters, int useFriendCharacter, int setFriendCharacter)
	{
		// For example, if one targeting bonus gives useBonus 2 for a summoned character and
		// another gives setBonus 1 for a party member, the drop gets 3. With no drop bonuses the
		// result is 0.
		int bonus = 0;
		foreach (var one in dropBonus_)
		{
			if (!one.IsTarget(drop)) continue;
			bonus += one.CalcBonus(useCharacters, setCharacters, useFriendCharacter, setFriendCharacter);
		}
		return bonus;
	}

	// キャラの説明欄にこのイベントのボーナスを並べる
	public void SetupSkillDescription(int baseElementNo, List<dmPassiveSkillDescriptionInterface> list)
	{
		foreach (var skill in bonusSkills_)
		{
			// Skills without a passiveSkill are skipped. Bonus skills go first, then drop bonuses.
			// The list must be non-null, and entries are appended to whatever it already holds.
			if (skill.elementNo == baseElementNo && skill.passiveSkill != null) list.Add(skill.passiveSkill);
		}
		foreach (var bonus in dropBonus_)
		{
			if (bonus.elementNo == baseElementNo) list.Add(bonus);
		}
	}

#region JSON
	public bool Parse(JSONObject json)
	{
		if (!json.IsObject) return JsonTool.Log("specialevent must be object", false);
		string tmp_model = null;
		string tmp_name = null;
		string tmp_scene = null;
		// specialModel must be non-empty because the set uses it as the dictionary key; name is
		// required but may be empty.
		if (!json.GetField(ref tmp_model, "specialModel") || string.IsNullOrEmpty(tmp_model)) return JsonTool.Log("not found: specialModel", false);
		if (!json.GetField(ref tmp_name, "name")) return JsonTool.Log("not found: name", false);
		// An absent or JSON-null rewardScene stays null, and Write then omits it.
		if (json.HasField("rewardScene") && !json["rewardScene"].IsNull)
		{
			if (!json.GetField(ref tmp_scene, "rewardScene")) return JsonTool.Log("format broken: rewardScene", false);
		}

		dmItemlizeOption tmp_option = null;
		if (json.HasField("itemlizeOption") && !json["itemlizeOption"].IsNull)
		{
			tmp_option = new dmItemlizeOption();
			if (!tmp_option.Parse(json["itemlizeOption"])) return JsonTool.Log("format broken: itemlizeOption", false);
		}

		var tmp_skills = new List<dmBonusSkill>();
		if (json.HasField("bonusSkills") && !JsonTool.ParseList(json["bonusSkills"], ref tmp_skills)) return JsonTool.Log("format broken: bonusSkills", false);
		// Null entries from the parsed list are dropped so that the loops here need no null
		// checks.
		tmp_skills.RemoveAll(x => x == null);
		var tmp_drops = new List<dmDropBonus>();
		if (json.HasField("dropBonus") && !JsonTool.ParseList(json["dropBonus"], ref tmp_drops)) return JsonTool.Log("format broken: dropBonus", false);
		tmp_drops.RemoveAll(x => x == null);

		// Reached only when every part parsed, so a failure above leaves this object unchanged.
		specialModel = tmp_model;
		name = tmp_name;
		rewardScene = tmp_scene;
		itemlizeOption = tmp_option;
		bonusSkills_ = tmp_skills;
		dropBonus_ = tmp_drops;
		return true;
	}

	public void Write(JsonTool.Writer writer)
	{
		writer.BeginObject();
		writer.Write("specialModel", specialModel);
		writer.Write("name", name);
		if (rewardScene != null) writer.Write("rewardScene", rewardScene);
		if (itemlizeOption != null) writer.Write("itemlizeOption", itemlizeOption);
		// Both lists are always written, even when empty.
		writer.Write("bonusSkills", bonusSkills_);
		writer.Write("dropBonus", dropBonus_);
		writer.EndObject();
	}
#endregion
}
