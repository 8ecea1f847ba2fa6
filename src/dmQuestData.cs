/*
 * Parses one quest's master data from JSON into a tree of nested classes: degrees, which hold
 * floors, waves of enemy groups, reinforcements, gate, transporters, triggers, rewards, challenges
 * and sub characters. Each class has a Parse that resets its fields to defaults and then reads
 * only the keys present, using the shared static Read helpers, and a Write that emits the same
 * keys so the output can be parsed again. Parse fails fast: the first bad or missing required
 * value is logged through JsonTool.Log and makes every enclosing Parse return false.
 * UpdateAchievement is a separate pass that overlays clear flags by array position, so it must run
 * after Parse, which resets those flags.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// クエスト1件のマスターデータ（questset の kind:"Info"）。
/// 難易度（degree）ごとにフロア、ウェーブ、敵、報酬、チャレンジ、サブキャラなどを持つ。
/// Write は Parse が読むキーで書き出すので、スペックキャッシュから再読込できる。
/// </summary>
public class dmQuestData : dmQuestBaseData, JsonTool.IJsonConvetable
{
#region 列挙
	// ステータス（並びは進行順。グループは子の最小値を使う）
	public enum Status {
		Hidden,		// 非表示
		Close,		// 施錠
		New,		// 新規解放（未挑戦）
		Open,		// 解放済み（難易度選択可）
		Normal,		// 挑戦済み
		Clear,		// クリア
		Complete,	// チャレンジ含め全達成
	}

	// ジャンル
	public enum Genre {
		MainStory,
		Normal,
		SideStory,
		Event,
		Other,
	}

	// キャンペーン
	public enum Campaign {
		None,
		StaminaHalf,	// 消費スタミナ半減
	}

	// 召喚・使用禁止
	public enum Prohibit {
		Daemon,
		Monster,
		Gimmick,
		MasterSkill,
	}

	/// <summary>
	/// Returns a fixed warning label for each named Prohibit value.
	/// </summary>
	public static string ProhibitToString(Prohibit prohibit)
	{
		switch (prohibit)
		{
			case Prohibit.Daemon: return "！デーモン召喚不可！";
			case Prohibit.Monster: return "！モンスター召喚不可！";
			case Prohibit.Gimmick: return "！ギミック設置不可！";
			case Prohibit.MasterSkill: return "！マスタースキル使用不可！";
		}
		// Fallback for a value outside the four cases, such as an integer cast to Prohibit;
		// ToString then gives the number, e.g. 7 becomes "！7不可！".
		return "！" + prohibit.ToString() + "不可！";
	}
#endregion

#region データメンバ
	// 消費スタミナ（キャンペーン適用前）
	private int stamina_;

	// 消費スタミナ：スタミナ半減キャンペーン中は半分（切り上げ、最低1）
	public int stamina {
		get {
			// Halving rounds up: stamina_ 5 gives (5+1)/2 = 3, 2 gives 1, 1 gives 1. A value of
			// zero or below skips halving and is returned unchanged.
			if (campaign == Campaign.StaminaHalf && stamina_ > 0)
			{
				return Mathf.Max(1, (stamina_ + 1) / 2);
			}
			return stamina_;
		}
		// The setter stores the base value, so the discount is applied again on each read and
		// never stored.
		set { stamina_ = value; }
	}

	// 前後のシナリオ
	public string beforeScenarioId;
	public string afterScenarioId;

	// コンティニュー可否
	public bool canContinue = true;

	// 残り敵数の表示可否
	public bool canRemainDisplay = true;

	// BGM
	public dmResourceData bgm;

	// 難易度リスト
	private List<dmDegreeData> degrees_ = new List<dmDegreeData>();
	/// <summary>
	/// Returns the live list. Parse swaps in a new list, so a reference taken before a re-parse no
	/// longer reflects this quest.
	/// </summary>
	public List<dmDegreeData> degrees { get { return degrees_; } }
#endregion

	public dmQuestData()
	{
		// Marks every newly built instance as the Info record of its quest set.
		this.kind = Kind.Info;
	}

	// 難易度の番号
	public int degreeIndex(dmDegreeData degree)
	{
		// dmDegreeData defines no Equals, so this matches by reference; a degree from another
		// quest, or null, gives -1.
		return degrees_.IndexOf(degree);
	}

	// 注意書き（ノート、コンティニュー不可、禁止事項）があるか
	public bool hasNotes(dmDegreeData degree)
	{
		// A quest that forbids continuing has notes for every degree, even a null one, so this
		// quest-wide check comes before the null check.
		if (!canContinue) return true;
		if (degree == null) return false;
		if (degree.notes != null && degree.notes.Count > 0) return true;
		if (degree.prohibits != null && degree.prohibits.Count > 0) return true;
		return false;
	}

#region 達成状況
	// {no|id, degrees:[{firstClear:bool, challenges:[bool,...]}, ...]}
	public override bool UpdateAchievement(JSONObject json)
	{
		// When the key is absent, no degree flags change. Entries are paired with degrees by
		// position; extra entries on either side are ignored.
		if (json.HasField("degrees"))
		{
			var list = json["degrees"];
			if (!list.IsArray) return JsonTool.Log("achieve degrees must be array", false);
			for (int i = 0; i < list.Count && i < degrees_.Count; i++)
			{
				// Stops at the first degree that fails, so degrees before it keep their new flags
				// while later ones keep their old ones.
				if (!degrees_[i].UpdateAchievement(list.list[i])) return JsonTool.Log("achieve degree " + i, false);
			}
		}
		return base.UpdateAchievement(json);
	}
#endregion

#region JSON
	/// <summary>
	/// In the Read helpers, a missing key returns true and leaves the value untouched, so each
	/// caller sets the default first; a key that is present with the wrong type logs and returns
	/// false.
	/// </summary>
	static bool ReadInt(JSONObject json, string key, ref int value)
	{
		if (!json.HasField(key)) return true;
		if (!json[key].IsNumber) return JsonTool.Log("format broken: " + key, false);
		value = (int)json[key].i;
		return true;
	}
	static bool ReadFloat(JSONObject json, string key, ref float value)
	{
		if (!json.HasField(key)) return true;
		if (!json[key].IsNumber) return JsonTool.Log("format broken: " + key, false);
		value = json[key].f;
		return true;
	}
	static bool ReadBool(JSONObject json, string key, ref bool value)
	{
		if (!json.HasField(key)) return true;
		if (!json[key].IsBool) return JsonTool.Log("format broken: " + key, false);
		value = json[key].b;
		return true;
	}
	/// <summary>
	/// Unlike the number readers, an explicit JSON null is treated like a missing key. An empty
	/// string is stored as null, so "" and absence look the same to callers and to Write, which
	/// omits null strings.
	/// </summary>
	static bool ReadString(JSONObject json, string key, ref string value)
	{
		if (!json.HasField(key) || json[key].IsNull) return true;
		if (!json[key].IsString) return JsonTool.Log("format broken: " + key, false);
		value = string.IsNullOrEmpty(json[key].str) ? null : json[key].str;
		return true;
	}
	/// <summary>
	/// A position is required: a missing key is an error here, unlike the other readers. dmChipPos
	/// is a struct (it is used as dmChipPos?), so Parse fills the caller's value in place through
	/// the ref.
	/// </summary>
	static bool ReadChipPos(JSONObject json, string key, ref dmChipPos value)
	{
		if (!json.HasField(key)) return JsonTool.Log("not found: " + key, false);
		if (!value.Parse(json[key])) return JsonTool.Log("format broken: " + key, false);
		return true;
	}
	static bool ReadTarget(JSONObject json, ref dmChipPos? target)
	{
		// Cleared first, so a record without "target" does not keep a target from an earlier
		// parse.
		target = null;
		if (!json.HasField("target") || json["target"].IsNull) return true;
		var pos = new dmChipPos();
		// Parsed into a local and assigned only on success, so a broken target leaves the field
		// null.
		if (!pos.Parse(json["target"])) return JsonTool.Log("format broken: target", false);
		target = pos;
		return true;
	}
	static bool ReadTrigger(JSONObject json, string key, ref dmTriggerData trigger)
	{
		// Cleared first, so an absent or null key yields no trigger; on a parse failure the field
		// keeps the new, partly filled trigger and the caller's Parse returns false.
		trigger = null;
		if (!json.HasField(key) || json[key].IsNull) return true;
		trigger = new dmTriggerData();
		if (!trigger.Parse(json[key])) return JsonTool.Log("format broken: " + key, false);
		return true;
	}
	static bool ReadEnumList<T>(JSONObject json, string key, ref List<T> list)
	{
		// Always a fresh list, so a missing or null key yields an empty list, never null. One
		// unparseable element fails the whole key, and the elements added before it stay in the
		// list.
		list = new List<T>();
		if (!json.HasField(key) || json[key].IsNull) return true;
		if (!json[key].IsArray) return JsonTool.Log("must be array: " + key, false);
		foreach (var one in json[key].list)
		{
			T value = default(T);
			if (!JsonTool.TryParse<T>(one, ref value)) return JsonTool.Log("format broken: " + key, false);
			list.Add(value);
		}
		return true;
	}
	static bool ReadList<T>(JSONObject json, string key, ref List<T> list) where T : class, JsonTool.IJsonConvetable, new()
	{
		// A missing key yields an empty list. An explicit null value goes on to
		// JsonTool.ParseList, unlike the other readers; null entries it returns are removed, so
		// callers can iterate without null checks.
		list = new List<T>();
		if (!json.HasField(key)) return true;
		if (!JsonTool.ParseList(json[key], ref list)) return JsonTool.Log("format broken: " + key, false);
		list.RemoveAll(x => x == null);
		return true;
	}

	public override bool Parse(JSONObject json)
	{
		// Base fields come first; if they fail, nothing in this class is touched.
		if (!base.Parse(json)) return false;

		// Missing or null campaign means no discount; an unknown name is an error.
		campaign = Campaign.None;
		if (json.HasField("campaign") && !json["campaign"].IsNull)
		{
			if (!JsonTool.TryParse<Campaign>(json["campaign"], ref campaign)) return JsonTool.Log("format broken: campaign", false);
		}
		// Every optional field is reset before it is read, so parsing into a reused instance keeps
		// no stale values.
		stamina_ = 0;
		if (!ReadInt(json, "stamina", ref stamina_)) return false;
		beforeScenarioId = null;
		afterScenarioId = null;
		if (!ReadString(json, "beforeScenarioId", ref beforeScenarioId)) return false;
		if (!ReadString(json, "afterScenarioId", ref afterScenarioId)) return false;
		canContinue = true;
		canRemainDisplay = true;
		if (!ReadBool(json, "canContinue", ref canContinue)) return false;
		if (!ReadBool(json, "canRemainDisplay", ref canRemainDisplay)) return false;

		bgm = null;
		// A bgm value that dmResourceData does not accept as resource JSON is silently treated as
		// no BGM rather than as an error.
		if (json.HasField("bgm") && dmResourceData.IsValidResourceJson(json["bgm"]))
		{
			bgm = new dmResourceData();
			if (!bgm.Parse(json["bgm"], "bgm/", null)) return JsonTool.Log("format broken: bgm", false);
		}

		// Checked explicitly because ReadList treats a missing key as an empty list; the count
		// check then also rejects an explicit empty array.
		if (!json.HasField("degrees")) return JsonTool.Log("not found: degrees", false);
		if (!ReadList(json, "degrees", ref degrees_)) return false;
		if (degrees_.Count == 0) return JsonTool.Log("empty: degrees", false);
		return true;
	}

	public override void WriteBody(JsonTool.Writer writer)
	{
		base.WriteBody(writer);
		writer.Write("campaign", campaign);
		// Writes the base value, not the discounted getter: stamina 10 read as 5 during
		// StaminaHalf is still written as 10, so reloading never halves twice.
		writer.Write("stamina", stamina_);
		// Null scenario ids are omitted; on reload ReadString leaves them null, so they survive
		// the round trip.
		if (beforeScenarioId != null) writer.Write("beforeScenarioId", beforeScenarioId);
		if (afterScenarioId != null) writer.Write("afterScenarioId", afterScenarioId);
		writer.Write("canContinue", canContinue);
		writer.Write("canRemainDisplay", canRemainDisplay);
		if (bgm != null) writer.Write("bgm", bgm);
		writer.Write("degrees", degrees_);
	}
#endregion

#region 自動ロードオブジェクト
	/// <summary>
	/// A prefab from a bundle that a degree loads automatically, placed by chip position, by world
	/// position or on the UI canvas.
	/// </summary>
	public class AutoLoadItem : JsonTool.IJsonConvetable
	{
		public enum PosKind {
			ChipPos,	// マップのチップ座標
			WorldPos,	// ワールド座標
			Canvas,		// UIキャンバス
		}
		public string bundle;
		public string prefab;
		public PosKind poskind = PosKind.WorldPos;
		public dmChipPos chippos;
		public Vector3 pos = Vector3.zero;

		public bool Parse(JSONObject json)
		{
			// bundle and prefab are required; the position kind is then inferred from whichever
			// position key is present.
			if (!json.IsObject) return JsonTool.Log("autoload must be object", false);
			if (!json.GetField(ref bundle, "bundle")) return JsonTool.Log("not found: autoload.bundle", false);
			if (!json.GetField(ref prefab, "prefab")) return JsonTool.Log("not found: autoload.prefab", false);
			// chippos wins over pos, and neither key means Canvas. The fields are not reset, so a
			// reused item keeps its old position values for the kind not read.
			if (json.HasField("chippos"))
			{
				poskind = PosKind.ChipPos;
				if (!chippos.Parse(json["chippos"])) return JsonTool.Log("format broken: autoload.chippos", false);
			}
			else if (json.HasField("pos"))
			{
				poskind = PosKind.WorldPos;
				if (!JsonTool.TryParse(json["pos"], ref pos)) return JsonTool.Log("format broken: autoload.pos", false);
			}
			else
			{
				poskind = PosKind.Canvas;
			}
			// An explicit poskind is applied after inference and overrides it; e.g. {"chippos":…,
			// "poskind":"Canvas"} parses the chip position but ends as Canvas.
			if (json.HasField("poskind") && !JsonTool.TryParse<PosKind>(json["poskind"], ref poskind))
				return JsonTool.Log("format broken: autoload.poskind", false);
			return true;
		}
		public void Write(JsonTool.Writer writer)
		{
			writer.BeginObject();
			writer.Write("bundle", bundle);
			writer.Write("prefab", prefab);
			// Only the position matching poskind is written, so a round trip gives back the same
			// kind.
			writer.Write("poskind", poskind);
			if (poskind == PosKind.ChipPos) writer.Write("chippos", chippos);
			if (poskind == PosKind.WorldPos) writer.Write("pos", pos);
			writer.EndObject();
		}
	}
#endregion

#region 難易度
	/// <summary>
	/// One difficulty of the quest with everything needed to play it, plus its rewards and clear
	/// state.
	/// </summary>
	public class dmDegreeData : JsonTool.IJsonConvetable
	{
		// 難易度名
		public string name;
		// マップ
		public List<dmFloorData> floors = new List<dmFloorData>();
		// 追加で読むフロアバンドル
		public List<string> bundle = new List<string>();
		// 自動ロードオブジェクト
		public List<AutoLoadItem> autoload = new List<AutoLoadItem>();
		// 攻略対象のゲート（無いことがある）
		public dmGateData gate;
		// 敵ウェーブ
		public List<dmWaveData> waves = new List<dmWaveData>();
		// 援軍
		public List<dmHelpCharaData> helpCharas = new List<dmHelpCharaData>();
		// 転送装置
		public List<dmTransporterData> transporters = new List<dmTransporterData>();
		// 成功・失敗条件
		public dmTriggerData successTrigger;
		public dmTriggerData failureTrigger;
		private string successExplain_;
		private string failureExplain_;
		// 制限時間（秒）
		public int timeLimit;
		public int readyTimeLimit;
		// マナ回復設定（0以下は既定値）
		public float manaRecoverTime;
		public int manaRecoverValue;
		// 推奨レベル
		public int recommandLevel;
		// 獲得経験値
		public int masterExp;
		public int skillExp;
		// 獲得魔素
		public int maso;
		// 注意書き、禁止事項
		public List<string> notes = new List<string>();
		public List<Prohibit> prohibits = new List<Prohibit>();
		// 報酬
		public dmFirstClearData firstClearFees = new dmFirstClearData();
		public List<dmRewardData> dropFees = new List<dmRewardData>();
		public List<dmChallengeData> challenges = new List<dmChallengeData>();
		// サブキャラ（助っ人候補）
		public List<dmSubCharacterData> subCharas = new List<dmSubCharacterData>();
		// 敵の属性一覧（未指定なら敵データから作る）
		private List<dmElementData.DivisionType> enemyDivisionList_;

		public string successExplain {
			// Explicit text wins; otherwise the trigger's own formatted text, or empty when there
			// is no trigger. Since ReadString turns "" into null, an empty explain in JSON also
			// falls back to the trigger.
			get { return successExplain_ ?? (successTrigger == null ? string.Empty : successTrigger.formattedExplain); }
		}
		public string failureExplain {
			get { return failureExplain_ ?? (failureTrigger == null ? string.Empty : failureTrigger.formattedExplain); }
		}

		public List<dmElementData.DivisionType> enemyDivisionList {
			// Built on first read and cached. Later edits to waves are not reflected until the
			// field is set to null again; a set value, including null, replaces the cache.
			get {
				if (enemyDivisionList_ == null) enemyDivisionList_ = MakeEnemyDivisionList();
				return enemyDivisionList_;
			}
			set { enemyDivisionList_ = value; }
		}

		/// <summary>
		/// Distinct divisions in order of first appearance across all waves; enemies whose
		/// elementNo is not found in dmElementDataSet are skipped. E.g. enemies of divisions A, B,
		/// A give [A, B].
		/// </summary>
		List<dmElementData.DivisionType> MakeEnemyDivisionList()
		{
			var list = new List<dmElementData.DivisionType>();
			var elemset = dmElementDataSet.Get();
			foreach (var wave in waves)
			{
				foreach (var enemy in wave.enemies)
				{
					var elem = elemset.Find(enemy.elementNo);
					if (elem == null) continue;
					if (!list.Contains(elem.division)) list.Add(elem.division);
				}
			}
			return list;
		}

		// 敵番号からウェーブと敵グループを探す
		public bool FindEnemy(int no, out dmWaveData wave, out dmEnemyGroupData group)
		{
			// Returns the first group with that number in wave order; no uniqueness check is made.
			foreach (var w in waves)
			{
				foreach (var e in w.enemies)
				{
					if (e.no != no) continue;
					wave = w;
					group = e;
					return true;
				}
			}
			wave = null;
			group = null;
			return false;
		}

		// チップ位置の障害物を探す（位置の y がフロア番号）
		public dmFloorData.dmObstacleData FindObstacle(dmChipPos pos)
		{
			// The y coordinate is the floor index; out of range gives null instead of throwing.
			if (pos.y < 0 || pos.y >= floors.Count) return null;
			return floors[pos.y].FindObstacle(pos);
		}

		public bool UpdateAchievement(JSONObject json)
		{
			if (!json.IsObject) return JsonTool.Log("achieve degree must be object", false);
			// An absent key leaves the first-clear flag as it was.
			if (json.HasField("firstClear"))
			{
				if (!json["firstClear"].IsBool) return JsonTool.Log("format broken: firstClear", false);
				firstClearFees.clearFlag = json["firstClear"].b;
			}
			if (json.HasField("challenges"))
			{
				var flags = new List<bool>();
				if (!JsonTool.ParseList(json["challenges"], ref flags)) return JsonTool.Log("format broken: challenges", false);
				// Flags map to challenges by position; extras on either side are ignored, so a
				// shorter array leaves the remaining challenges unchanged.
				for (int i = 0; i < flags.Count && i < challenges.Count; i++)
				{
					challenges[i].clearFlag = flags[i];
				}
			}
			return true;
		}

		public bool Parse(JSONObject json)
		{
			if (!json.IsObject) return JsonTool.Log("degree must be object", false);
			name = string.Empty;
			if (!ReadString(json, "name", ref name)) return false;
			// A JSON null leaves the empty default, and "" comes back from ReadString as null, so
			// name is never null after a successful Parse.
			if (name == null) name = string.Empty;

			// floors is required and must be non-empty, as ReadList alone would accept a missing
			// key.
			if (!json.HasField("floors")) return JsonTool.Log("not found: floors", false);
			if (!ReadList(json, "floors", ref floors)) return false;
			if (floors.Count == 0) return JsonTool.Log("empty: floors", false);

			bundle = new List<string>();
			if (json.HasField("bundle") && !JsonTool.ParseList(json["bundle"], ref bundle)) return JsonTool.Log("format broken: bundle", false);
			if (!ReadList(json, "autoload", ref autoload)) return false;

			gate = null;
			if (json.HasField("gate") && !json["gate"].IsNull)
			{
				gate = new dmGateData();
				if (!gate.Parse(json["gate"])) return JsonTool.Log("format broken: gate", false);
			}

			if (!ReadList(json, "waves", ref waves)) return false;
			// Wave indices are assigned from array order and are not part of the JSON, so
			// reordering waves changes the numbers the server sees.
			for (int i = 0; i < waves.Count; i++) waves[i].index = i;
			if (!ReadList(json, "helpCharas", ref helpCharas)) return false;
			if (!ReadList(json, "transporters", ref transporters)) return false;

			if (!ReadTrigger(json, "successTrigger", ref successTrigger)) return false;
			if (!ReadTrigger(json, "failureTrigger", ref failureTrigger)) return false;
			successExplain_ = null;
			failureExplain_ = null;
			if (!ReadString(json, "successExplain", ref successExplain_)) return false;
			if (!ReadString(json, "failureExplain", ref failureExplain_)) return false;

			timeLimit = 0; readyTimeLimit = 0; manaRecoverTime = 0f; manaRecoverValue = 0;
			recommandLevel = 0; masterExp = 0; skillExp = 0; maso = 0;
			if (!ReadInt(json, "timeLimit", ref timeLimit)) return false;
			if (!ReadInt(json, "readyTimeLimit", ref readyTimeLimit)) return false;
			if (!ReadFloat(json, "manaRecoverTime", ref manaRecoverTime)) return false;
			if (!ReadInt(json, "manaRecoverValue", ref manaRecoverValue)) return false;
			if (!ReadInt(json, "recommandLevel", ref recommandLevel)) return false;
			if (!ReadInt(json, "masterExp", ref masterExp)) return false;
			if (!ReadInt(json, "skillExp", ref skillExp)) return false;
			if (!ReadInt(json, "maso", ref maso)) return false;

			notes = new List<string>();
			if (json.HasField("notes") && !JsonTool.ParseList(json["notes"], ref notes)) return JsonTool.Log("format broken: notes", false);
			if (!ReadEnumList(json, "prohibits", ref prohibits)) return false;

			// An explicit list disables building from enemy data; without the key the list is
			// rebuilt on next read.
			enemyDivisionList_ = null;
			if (json.HasField("enemyDivisionList"))
			{
				var list = new List<dmElementData.DivisionType>();
				if (!ReadEnumList(json, "enemyDivisionList", ref list)) return false;
				enemyDivisionList_ = list;
			}

			// A fresh object resets clearFlag to false, which is why UpdateAchievement must run
			// after Parse.
			firstClearFees = new dmFirstClearData();
			if (!ReadList(json, "firstClearFees", ref firstClearFees.fees)) return false;
			if (!ReadList(json, "dropFees", ref dropFees)) return false;
			if (!ReadList(json, "challenges", ref challenges)) return false;
			if (!ReadList(json, "subCharas", ref subCharas)) return false;
			return true;
		}

		/// <summary>
		/// Mirrors the keys Parse reads. The explain texts are written from their backing fields,
		/// so a fallback taken from a trigger is not frozen into the output.
		/// </summary>
		public void Write(JsonTool.Writer writer)
		{
			writer.BeginObject();
			writer.Write("name", name);
			writer.Write("floors", floors);
			writer.Write("bundle", bundle);
			writer.Write("autoload", autoload);
			if (gate != null) writer.Write("gate", gate);
			writer.Write("waves", waves);
			writer.Write("helpCharas", helpCharas);
			writer.Write("transporters", transporters);
			if (successTrigger != null) writer.Write("successTrigger", successTrigger);
			if (failureTrigger != null) writer.Write("failureTrigger", failureTrigger);
			if (successExplain_ != null) writer.Write("successExplain", successExplain_);
			if (failureExplain_ != null) writer.Write("failureExplain", failureExplain_);
			writer.Write("timeLimit", timeLimit);
			writer.Write("readyTimeLimit", readyTimeLimit);
			writer.Write("manaRecoverTime", manaRecoverTime);
			writer.Write("manaRecoverValue", manaRecoverValue);
			writer.Write("recommandLevel", recommandLevel);
			writer.Write("masterExp", masterExp);
			writer.Write("skillExp", skillExp);
			writer.Write("maso", maso);
			writer.Write("notes", notes);
			writer.Write("prohibits", prohibits);
			// Once the enemyDivisionList getter has been read, the built list is cached here and
			// is written out as if it had been given explicitly.
			if (enemyDivisionList_ != null) writer.Write("enemyDivisionList", enemyDivisionList_);
			writer.Write("firstClearFees", firstClearFees.fees);
			writer.Write("dropFees", dropFees);
			writer.Write("challenges", challenges);
			writer.Write("subCharas", subCharas);
			writer.EndObject();
		}
	}
#endregion

#region ウェーブと敵
	/// <summary>
	/// A group of enemies that appear together, possibly after a trigger and repeatedly when
	/// nolimit is set.
	/// </summary>
	public class dmWaveData : JsonTool.IJsonConvetable
	{
		// 難易度内の番号（サーバーの waves はこの番号）
		public int index;
		// 出現条件（null なら常に）
		public dmTriggerData trigger;
		// 出現間隔（秒）
		public float popupSpan;
		// 無制限に湧き続けるか（出現比率 ratio で抽選）
		public bool nolimit;
		public List<dmEnemyGroupData> enemies = new List<dmEnemyGroupData>();

		/// <summary>
		/// index is set by the owning degree, not read here.
		/// </summary>
		public bool Parse(JSONObject json)
		{
			if (!json.IsObject) return JsonTool.Log("wave must be object", false);
			if (!ReadTrigger(json, "trigger", ref trigger)) return false;
			popupSpan = 0f;
			nolimit = false;
			if (!ReadFloat(json, "popupSpan", ref popupSpan)) return false;
			if (!ReadBool(json, "nolimit", ref nolimit)) return false;
			if (!ReadList(json, "enemies", ref enemies)) return false;
			return true;
		}
		public void Write(JsonTool.Writer writer)
		{
			writer.BeginObject();
			if (trigger != null) writer.Write("trigger", trigger);
			writer.Write("popupSpan", popupSpan);
			writer.Write("nolimit", nolimit);
			writer.Write("enemies", enemies);
			writer.EndObject();
		}
	}

	/// <summary>
	/// One placed enemy with its stats, position and optional target.
	/// </summary>
	public class dmEnemyGroupData : JsonTool.IJsonConvetable
	{
		// 敵番号（難易度内で一意）
		public int no;
		public int elementNo;
		// 固有名（null なら属性名＋通し記号）
		public string name;
		public int level = 1;
		// fixedParam のときだけ maxHp/atk を使う
		public bool fixedParam;
		public int maxHp;
		public int atk;
		public int activeSkillLevel = 1;
		public List<int> passiveSkillLevels = new List<int>();
		public int skillGauge;
		public dmChipPos chipPos;
		public dmChipPos? target;
		public bool immortal;
		// 無制限ウェーブでの出現比率
		public float ratio = 1f;

		private NamePostfixer postfixer_;

		public void SetNamePostfixer(NamePostfixer postfixer)
		{
			postfixer_ = postfixer;
		}

		// 表示名：固有名、なければ属性名（同属性が複数なら A,B,... を付ける）
		public string GetEnemyName(string elementName)
		{
			// A fixed name wins; otherwise the element name, plus the postfix from a NamePostfixer
			// set through SetNamePostfixer when there is one.
			if (name != null) return name;
			if (postfixer_ != null) return elementName + postfixer_.postfix;
			return elementName;
		}

		// パラメータを固定値にする（編集ツール）
		public void SetupFixed(int level, int maxHp, int atk, int activeSkillLevel, int passiveSkillLevel)
		{
			this.fixedParam = true;
			this.maxHp = maxHp;
			this.atk = atk;
			SetupLevel(level, activeSkillLevel, passiveSkillLevel);
			// SetupLevel sets fixedParam to false, so it has to be set again after that call.
			this.fixedParam = true;
		}

		// レベルから計算させる（編集ツール）
		public void SetupLevel(int level, int activeSkillLevel, int passiveSkillLevel)
		{
			this.fixedParam = false;
			this.level = level;
			this.activeSkillLevel = activeSkillLevel;
			// Only overwrites existing entries; the list length stays the same, so an empty list
			// stays empty.
			for (int i = 0; i < passiveSkillLevels.Count; i++) passiveSkillLevels[i] = passiveSkillLevel;
		}

		public bool Parse(JSONObject json)
		{
			if (!json.IsObject) return JsonTool.Log("enemy must be object", false);
			// no and elementNo are required; everything else falls back to the defaults set just
			// below.
			if (!json.GetField(ref no, "no")) return JsonTool.Log("not found: enemy.no", false);
			if (!json.GetField(ref elementNo, "elementNo")) return JsonTool.Log("not found: enemy.elementNo", false);
			name = null;
			if (!ReadString(json, "name", ref name)) return false;
			level = 1; maxHp = 0; atk = 0; activeSkillLevel = 1; skillGauge = 0; ratio = 1f;
			fixedParam = false; immortal = false;
			if (!ReadInt(json, "level", ref level)) return false;
			if (!ReadBool(json, "fixedParam", ref fixedParam)) return false;
			if (!ReadInt(json, "maxHp", ref maxHp)) return false;
			if (!ReadInt(json, "atk", ref atk)) return false;
			if (!ReadInt(json, "activeSkillLevel", ref activeSkillLevel)) return false;
			passiveSkillLevels = new List<int>();
			if (json.HasField("passiveSkillLevels") && !JsonTool.ParseList(json["passiveSkillLevels"], ref passiveSkillLevels))
				return JsonTool.Log("format broken: passiveSkillLevels", false);
			if (!ReadInt(json, "skillGauge", ref skillGauge)) return false;
			// Reads "chipPos" when present, else "pos"; one of the two must exist. Write always
			// uses "chipPos".
			if (!ReadChipPos(json, json.HasField("chipPos") ? "chipPos" : "pos", ref chipPos)) return false;
			if (!ReadTarget(json, ref target)) return false;
			if (!ReadBool(json, "immortal", ref immortal)) return false;
			if (!ReadFloat(json, "ratio", ref ratio)) return false;
			return true;
		}
		public void Write(JsonTool.Writer writer)
		{
			writer.BeginObject();
			writer.Write("no", no);
			writer.Write("elementNo", elementNo);
			if (name != null) writer.Write("name", name);
			writer.Write("level", level);
			writer.Write("fixedParam", fixedParam);
			writer.Write("maxHp", maxHp);
			writer.Write("atk", atk);
			writer.Write("activeSkillLevel", activeSkillLevel);
			writer.Write("passiveSkillLevels", passiveSkillLevels);
			writer.Write("skillGauge", skillGauge);
			writer.Write("chipPos", chipPos);
			if (target.HasValue) writer.Write("target", target.Value);
			writer.Write("immortal", immortal);
			writer.Write("ratio", ratio);
			writer.EndObject();
		}
	}
#endregion

#region 援軍
	/// <summary>
	/// A reinforcement character that joins at a position, at start or when its trigger fires.
	/// </summary>
	public class dmHelpCharaData : JsonTool.IJsonConvetable
	{
		// 援軍番号（クエスト内で一意）
		public int no;
		public int elementNo;
		public string name;
		public int level = 1;
		public int maten;
		public bool fixedParam;
		public int maxHp;
		public int atk;
		public int activeSkillLevel = 1;
		/// <summary>
		/// The key is the singular "passiveSkillLevel", unlike the plural key used for enemies;
		/// Parse and Write keep to their own key in each class.
		/// </summary>
		public List<int> passiveSkillLevel = new List<int>();
		public int skillGauge;
		public dmChipPos pos;
		public dmChipPos? target;
		// 出現条件（null なら開始時）
		public dmTriggerData trigger;

		public bool Parse(JSONObject json)
		{
			if (!json.IsObject) return JsonTool.Log("helpChara must be object", false);
			if (!json.GetField(ref no, "no")) return JsonTool.Log("not found: helpChara.no", false);
			if (!json.GetField(ref elementNo, "elementNo")) return JsonTool.Log("not found: helpChara.elementNo", false);
			name = null;
			if (!ReadString(json, "name", ref name)) return false;
			level = 1; maten = 0; maxHp = 0; atk = 0; activeSkillLevel = 1; skillGauge = 0; fixedParam = false;
			if (!ReadInt(json, "level", ref level)) return false;
			if (!ReadInt(json, "maten", ref maten)) return false;
			if (!ReadBool(json, "fixedParam", ref fixedParam)) return false;
			if (!ReadInt(json, "maxHp", ref maxHp)) return false;
			if (!ReadInt(json, "atk", ref atk)) return false;
			if (!ReadInt(json, "activeSkillLevel", ref activeSkillLevel)) return false;
			passiveSkillLevel = new List<int>();
			if (json.HasField("passiveSkillLevel") && !JsonTool.ParseList(json["passiveSkillLevel"], ref passiveSkillLevel))
				return JsonTool.Log("format broken: passiveSkillLevel", false);
			if (!ReadInt(json, "skillGauge", ref skillGauge)) return false;
			// Position uses only the "pos" key here and is required.
			if (!ReadChipPos(json, "pos", ref pos)) return false;
			if (!ReadTarget(json, ref target)) return false;
			if (!ReadTrigger(json, "trigger", ref trigger)) return false;
			return true;
		}
		public void Write(JsonTool.Writer writer)
		{
			writer.BeginObject();
			writer.Write("no", no);
			writer.Write("elementNo", elementNo);
			if (name != null) writer.Write("name", name);
			writer.Write("level", level);
			writer.Write("maten", maten);
			writer.Write("fixedParam", fixedParam);
			writer.Write("maxHp", maxHp);
			writer.Write("atk", atk);
			writer.Write("activeSkillLevel", activeSkillLevel);
			writer.Write("passiveSkillLevel", passiveSkillLevel);
			writer.Write("skillGauge", skillGauge);
			writer.Write("pos", pos);
			if (target.HasValue) writer.Write("target", target.Value);
			if (trigger != null) writer.Write("trigger", trigger);
			writer.EndObject();
		}
	}
#endregion

#region ゲートと転送装置
	/// <summary>
	/// The gate target of a degree. Create leaves rot null, and Write then omits it.
	/// </summary>
	public class dmGateData : JsonTool.IJsonConvetable
	{
		public int elementNo;
		public dmChipPos pos;
		public int maxHp;
		// Y軸回転（度）
		public float? rot;

		public static dmGateData Create(int elementNo, dmChipPos pos, int maxHp)
		{
			var gate = new dmGateData();
			gate.elementNo = elementNo;
			gate.pos = pos;
			gate.maxHp = maxHp;
			return gate;
		}

		public bool Parse(JSONObject json)
		{
			if (!json.IsObject) return JsonTool.Log("gate must be object", false);
			if (!json.GetField(ref elementNo, "elementNo")) return JsonTool.Log("not found: gate.elementNo", false);
			if (!ReadChipPos(json, "pos", ref pos)) return false;
			maxHp = 0;
			if (!ReadInt(json, "maxHp", ref maxHp)) return false;
			// Kept nullable so a gate without rotation is told apart from one rotated to 0
			// degrees.
			rot = null;
			if (json.HasField("rot") && !json["rot"].IsNull)
			{
				if (!json["rot"].IsNumber) return JsonTool.Log("format broken: gate.rot", false);
				rot = json["rot"].f;
			}
			return true;
		}
		public void Write(JsonTool.Writer writer)
		{
			writer.BeginObject();
			writer.Write("elementNo", elementNo);
			writer.Write("pos", pos);
			writer.Write("maxHp", maxHp);
			if (rot.HasValue) writer.Write("rot", rot.Value);
			writer.EndObject();
		}
	}

	/// <summary>
	/// Both ends are required; Parse fails if either is missing.
	/// </summary>
	public class dmTransporterData : JsonTool.IJsonConvetable
	{
		// 入口と出口（y がフロア番号）
		public dmChipPos from;
		public dmChipPos dest;

		public bool Parse(JSONObject json)
		{
			if (!json.IsObject) return JsonTool.Log("transporter must be object", false);
			if (!ReadChipPos(json, "from", ref from)) return false;
			if (!ReadChipPos(json, "dest", ref dest)) return false;
			return true;
		}
		public void Write(JsonTool.Writer writer)
		{
			writer.BeginObject();
			writer.Write("from", from);
			writer.Write("dest", dest);
			writer.EndObject();
		}
	}
#endregion

#region 報酬
	// 初回クリア報酬
	public class dmFirstClearData
	{
		public List<dmRewardData> fees = new List<dmRewardData>();
		// 受け取り済み
		public bool clearFlag;
	}

	// チャレンジ（達成条件と報酬）
	public class dmChallengeData : JsonTool.IJsonConvetable
	{
		public dmTriggerData trigger;
		public List<dmRewardData> fees = new List<dmRewardData>();
		// 達成済み
		public bool clearFlag;

		public dmChallengeData() {}
		public dmChallengeData(dmTriggerData trigger, dmRewardData fee, bool clearFlag)
		{
			this.trigger = trigger;
			// A null fee leaves the reward list empty.
			if (fee != null) this.fees.Add(fee);
			this.clearFlag = clearFlag;
		}

		public string formattedExplain {
			get { return trigger == null ? string.Empty : trigger.formattedExplain; }
		}

		public bool Parse(JSONObject json)
		{
			if (!json.IsObject) return JsonTool.Log("challenge must be object", false);
			// The key must exist, but a null value is accepted and leaves trigger null, which
			// formattedExplain shows as empty text.
			if (!json.HasField("trigger")) return JsonTool.Log("not found: challenge.trigger", false);
			if (!ReadTrigger(json, "trigger", ref trigger)) return false;
			if (!ReadList(json, "fees", ref fees)) return false;
			// Clear state is not in master data; it is reset here, set only by UpdateAchievement
			// and never written.
			clearFlag = false;
			return true;
		}
		public void Write(JsonTool.Writer writer)
		{
			writer.BeginObject();
			writer.Write("trigger", trigger);
			writer.Write("fees", fees);
			writer.EndObject();
		}
	}
#endregion

#region サブキャラ
	/// <summary>
	/// A helper character that the quest itself offers to bring along.
	/// </summary>
	public class dmSubCharacterData : JsonTool.IJsonConvetable
	{
		// 番号（難易度の subCharas 内の位置）
		public int no;
		public int elementNo;
		public string name;
		public int level = 1;
		public int hpCoef;
		public int atkCoef;
		public int maten;
		public int activeSkillLevel = 1;
		public int skillGauge;
		public List<int> passiveSkillLevel = new List<int>();
		// 使用時のフレンドポイント
		public int friendPoint;
		// 不死
		public bool immortal;

		public dmSubCharacterData() {}
		public dmSubCharacterData(int no, int elementNo, string name, int level, int hpCoef, int atkCoef, int maten,
			int activeSkillLevel, int skillGauge, int[] passiveSkillLevel, int friendPoint, bool immortal)
		{
			this.no = no;
			this.elementNo = elementNo;
			this.name = name;
			this.level = level;
			this.hpCoef = hpCoef;
			this.atkCoef = atkCoef;
			this.maten = maten;
			this.activeSkillLevel = activeSkillLevel;
			this.skillGauge = skillGauge;
			// The array is copied into a new list, so later changes to the caller's array do not
			// reach this object; null becomes an empty list.
			this.passiveSkillLevel = passiveSkillLevel == null ? new List<int>() : new List<int>(passiveSkillLevel);
			this.friendPoint = friendPoint;
			this.immortal = immortal;
		}

		public bool Parse(JSONObject json)
		{
			if (!json.IsObject) return JsonTool.Log("subChara must be object", false);
			// no is read as given; Parse does not check it against the entry's position in
			// subCharas.
			if (!json.GetField(ref no, "no")) return JsonTool.Log("not found: subChara.no", false);
			if (!json.GetField(ref elementNo, "elementNo")) return JsonTool.Log("not found: subChara.elementNo", false);
			name = null;
			if (!ReadString(json, "name", ref name)) return false;
			// Defaults for the optional fields, so a reused instance keeps no values from an
			// earlier parse.
			level = 1; hpCoef = 0; atkCoef = 0; maten = 0; activeSkillLevel = 1; skillGauge = 0; friendPoint = 0; immortal = false;
			if (!ReadInt(json, "level", ref level)) return false;
			if (!ReadInt(json, "hpCoef", ref hpCoef)) return false;
			if (!ReadInt(json, "atkCoef", ref atkCoef)) return false;
			if (!ReadInt(json, "maten", ref maten)) return false;
			if (!ReadInt(json, "activeSkillLevel", ref activeSkillLevel)) return false;
			if (!ReadInt(json, "skillGauge", ref skillGauge)) return false;
			passiveSkillLevel = new List<int>();
			if (json.HasField("passiveSkillLevel") && !JsonTool.ParseList(json["passiveSkillLevel"], ref passiveSkillLevel))
				return JsonTool.Log("format broken: passiveSkillLevel", false);
			if (!ReadInt(json, "friendPoint", ref friendPoint)) return false;
			if (!ReadBool(json, "immortal", ref immortal)) return false;
			return true;
		}
		public void Write(JsonTool.Writer writer)
		{
			writer.BeginObject();
			writer.Write("no", no);
			writer.Write("elementNo", elementNo);
			if (name != null) writer.Write("name", name);
			writer.Write("level", level);
			writer.Write("hpCoef", hpCoef);
			writer.Write("atkCoef", atkCoef);
			writer.Write("maten", maten);
			writer.Write("activeSkillLevel", activeSkillLevel);
			writer.Write("skillGauge", skillGauge);
			writer.Write("passiveSkillLevel", passiveSkillLevel);
			writer.Write("friendPoint", friendPoint);
			writer.Write("immortal", immortal);
			writer.EndObject();
		}
	}
#endregion
}
