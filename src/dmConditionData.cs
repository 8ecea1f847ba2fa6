/*
 * Evaluates display conditions for a listed entry: a set of individual conditions that must all
 * pass, plus a display count limit, an always-show flag and a hide-at-limit flag. Each Condition
 * holds a kind and up to three string options, and checks itself against the current time or
 * against player state in dmPlayer.Instance. The outer Check requires every condition to pass.
 * isDisplay combines the always-show flag, CanCheck, Check and the limit. endDate and renewDate
 * derive the earliest date at which the result may change, using period options and calendar
 * boundaries. Weekday sets are encoded as decimal digits and decoded by CheckWeekday.
 */
using System.Text;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// 条件データ
/// </summary>
public class dmConditionData : JsonTool.IJsonConvetable, System.IEquatable<dmConditionData> {
	/// <summary>
	/// 単独条件
	/// </summary>
	public class Condition : JsonTool.IJsonConvetable, System.IEquatable<Condition> {
		private dmConditionData.Kind kind_;
		private string option1_;
		private string option2_;
		private string option3_;

		/// <summary>
		/// ctor
		/// </summary>
		public Condition() {}

		public dmConditionData.Kind kind { get { return kind_; } }
		public string option1 { get { return option1_; } }
		public string option2 { get { return option2_; } }
		public string option3 { get { return option3_; } }

		/// <summary>
		/// With the debug display flag set, every condition passes. Quest, Mission and RegistDay
		/// always pass here, and CanCheck is what keeps entries that use them from being shown.
		/// Unknown kinds fail.
		/// </summary>
		public bool Check() {
			if (Config.Get().debugDisplay) {
				return true;
			}
			switch(kind) {
			case dmConditionData.Kind.Period:
			case dmConditionData.Kind.Monthly:
			case dmConditionData.Kind.Weekly:
				return CheckPeriod();
			case Kind.Weekday:
				return CheckWeekDay();
			case Kind.PlayerLevel:
				return CheckPlayerLevel();
			case Kind.CharaLevel:
				return CheckCharaLevel();
			case Kind.PowerupBonus:
				return CheckPowerupBonus();
			case Kind.Quest:
				return true;
			case Kind.Item:
				return CheckItem();
			case Kind.Mission:
				return true;
			case Kind.RegistDay:
				return true;
			default:
				return false;
			}
		}

		/// <summary>
		/// 開催中の確認
		/// </summary>
		private bool CheckPeriod() {
			// option1 and option2 are optional inclusive start and end times in TimeFormatter's
			// format, and a null side is left open. Monthly and Weekly use the same window.
			var now = DateTime.Now;
			if (option1 != null) {
				var start = TimeFormatter.Parse(option1);
				if (now < start) {
					return false;
				}
			}
			if (option2 != null) {
				var end = TimeFormatter.Parse(option2);
				if (now > end) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// 曜日チェック
		/// </summary>
		private bool CheckWeekDay() {
			int weekday;
			// option1 holds the weekday digit set described at CheckWeekday. A missing or
			// non-numeric value fails.
			if (string.IsNullOrEmpty(option1) || !int.TryParse(option1, out weekday)) {
				return false;
			}
			DateTime now = DateTime.Now;
			return dmConditionData.CheckWeekday(now, weekday);
		}

		/// <summary>
		/// プレイヤーレベルチェック
		/// </summary>
		private bool CheckPlayerLevel() {
			int level;
			if (string.IsNullOrEmpty(option1) || !int.TryParse(option1, out level)) {
				return false;
			}

			// An option2 of "LessThan" switches to an inclusive at-most test. For example, level
			// 10 with LessThan passes at player level 10 or lower; without it, the player level
			// must be at least 10.
			bool bLess = option2 != null && option2 == "LessThan";
			if (bLess) {
				return dmPlayer.Instance.level <= level;
			} else {
				return dmPlayer.Instance.level >= level;
			}
		}

		/// <summary>
		/// キャラクターレベルチェック
		/// </summary>
		private bool CheckCharaLevel() {
			// option1 is the character element number and option2 the level. option3 is an
			// optional "LessThan" with the same inclusive meaning as for player level. A character
			// the player does not have fails.
			int elementNo;
			if (string.IsNullOrEmpty(option1) || !int.TryParse(option1, out elementNo)) {
				return false;
			}
			int level;
			if (string.IsNullOrEmpty(option2) || !int.TryParse(option2, out level)) {
				return false;
			}

			dmCharacter chara = null;
			if (!dmPlayer.Instance.characters.TryGetValue(elementNo, out chara)) {
				return false;
			}

			bool bLess = option3 != null && option3 == "LessThan";
			if (bLess) {
				return chara.level <= level;
			} else {
				return chara.level >= level;
			}
		}

		/// <summary>
		/// 突破ボーナスチェック
		/// </summary>
		private bool CheckPowerupBonus() {
			int no;
			if (string.IsNullOrEmpty(option1) || !int.TryParse(option1, out no)) {
				return false;
			}
			// Passes when the player holds any powerup bonus whose no equals option1.
			foreach (var item in dmPlayer.Instance.powerupbonus) {
				if (item.no == no) {
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// アイテムチェック
		/// </summary>
		private bool CheckItem() {
			// option1 is the item number and option2 the required count. The check passes when the
			// held number is at least that count and fails for an item that is not held.
			int no;
			if (string.IsNullOrEmpty(option1) || !int.TryParse(option1, out no)) {
				return false;
			}
			int number;
			if (string.IsNullOrEmpty(option2) || !int.TryParse(option2, out number)) {
				return false;
			}
			dmItemSet item = null;
			if (!dmPlayer.Instance.items.TryGetValue(no, out item)) {
				return false;
			}
			return item.number >= number;
		}

		public override string ToString() {
			return "[" + kind.ToString()
				+ "/" + (option1 == null ? "(null)" : option1)
				+ "/" + (option2 == null ? "(null)" : option2)
				+ "/" + (option3 == null ? "(null)" : option3)
				+ "]";
		}


		/// <summary>
		/// JSON Parser
		/// </summary>
		/// <param name="json"></param>
		public bool Parse(JSONObject json) {
			// Options are reset first, so fields missing from this object read as null rather than
			// keeping earlier values.
			option1_ = null;
			option2_ = null;
			option3_ = null;

			if (!json.IsObject) {
				return JsonTool.Log("must be object");
			}

			//
			// 種類の取得
			//
			if (!JsonTool.TryParse(json["kind"], ref kind_) && !JsonTool.TryParse(json["Kind"], ref kind_)) {
				return JsonTool.Log("kind");
			}

			//
			// 連想配列の取得
			//
			if (json.HasField("option1") && !json.GetField(ref option1_, "option1")) {
				return JsonTool.Log("option1");
			}
			if (json.HasField("option2") && !json.GetField(ref option2_, "option2")) {
				return JsonTool.Log("option2");
			}
			if (json.HasField("option3") && !json.GetField(ref option3_, "option3")) {
				return JsonTool.Log("option3");
			}
			// Capitalized option keys are read after the lowercase ones, so when both spellings
			// appear the capitalized value wins.
			if (json.HasField("Option1") && !json.GetField(ref option1_, "Option1")) {
				return JsonTool.Log("Option1");
			}
			if (json.HasField("Option2") && !json.GetField(ref option2_, "Option2")) {
				return JsonTool.Log("Option2");
			}
			if (json.HasField("Option3") && !json.GetField(ref option3_, "Option3")) {
				return JsonTool.Log("Option3");
			}

			// Empty strings become null, so an empty option and a missing one compare, print and
			// write the same way.
			if (string.IsNullOrEmpty(option1_)) {
				option1_ = null;
			}
			if (string.IsNullOrEmpty(option2_)) {
				option2_ = null;
			}
			if (string.IsNullOrEmpty(option3_)) {
				option3_ = null;
			}

			return true;
		}

		/// <summary>
		/// コンバート
		/// </summary>
		public void Write(JsonTool.Writer writer) {
			writer.BeginObject();

			// Always writes lowercase keys and skips null options.
			writer.Write("kind", kind.ToString());
			if (option1 != null) {
				writer.Write("option1", option1);
			}
			if (option2 != null) {
				writer.Write("option2", option2);
			}
			if (option3 != null) {
				writer.Write("option3", option3);
			}

			writer.EndObject();
		}

		/// <summary>
		/// Options compare by string value. other must not be null.
		/// </summary>
		public bool Equals(Condition other) {
			if (kind != other.kind) return false;
			if (option1 != other.option1) return false;
			if (option2 != other.option2) return false;
			if (option3 != other.option3) return false;

			return true;
		}

		public override bool Equals(object obj) {
			if (obj==null || GetType()!=obj.GetType()) {
				return false;
			}
			return Equals(obj as Condition);
		}

		/// <summary>
		/// The hash uses only the kind, which equal conditions always share.
		/// </summary>
		public override int GetHashCode() {
			return kind.GetHashCode();
		}
	}


	/// <summary>
	/// 条件の種類
	/// </summary>
	public enum Kind {
		Period = 0,		// 期間
		Monthly,		// 月に一度 必ずペアで使うこと
		Weekly,			// 週に一度 必ずペアで使うこと
		Weekday,		// 曜日に一度
		PlayerLevel,	// プレイヤーレベル
		CharaLevel,		// キャラクターレベル
		PowerupBonus,	// 突破ボーナス
		Quest,			// クエストクリア
		Item,			// アイテム所持数
		Mission,        // ミッション
		RegistDay,		// 登録日数
	}

	//
	// メンバ変数
	//
	private List<Condition> conditions_;	// 条件すべてを満たす必要がある
	/// <summary>
	/// 0 means no limit.
	/// </summary>
	private int limit_;						// 表示制限回数
	private bool display_;					// 常時表示（一覧には表示する）
	private bool remove_;					// 非表示化（一覧にも表示しない）

	//
	// プロパティ
	//
	public IEnumerable<Condition> conditions { get { return conditions_; } }
	public int limit { get { return limit_; } }
	public bool display { get { return display_; } }	// 常時表示
	public bool remove { get { return remove_; } }	// 非表示化

	/// <summary>
	/// 条件のチェックを実行する
	/// </summary>
	public bool Check() {
		// A null list, which is the state before parsing, passes.
		if (conditions_ == null) {
			return true;
		}
		foreach(var condition in conditions) {
			if (!condition.Check()) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// 表示制限込みの条件チェックを実行する
	/// </summary>
	public bool Check(int counter) {
		if (!Check()) {
			return false;
		}
		// A limit of 0 disables the counter check. With limit 3, counters 0 to 2 pass and 3 or
		// more fail.
		if (limit > 0 && counter >= limit) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// 今チェック可能か
	/// </summary>
	public bool CanCheck() {
		// Returns false when any condition is Quest, Mission or RegistDay, the kinds that Check
		// passes without testing.
		if (conditions_ == null) {
			return true;
		}
		foreach(var condition in conditions) {
			switch(condition.kind) {
			case Kind.Quest:
			case Kind.Mission:
			case Kind.RegistDay:
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// チェックを実行し、表示可能な場合真を返す
	/// </summary>
	public bool isDisplay(int counter) {
		// The always-show flag skips every check, including the limit.
		if (display) {
			// 常時表示のはず
			return true;
		}

		if (!CanCheck()) {
			return false;
		}
		if (!Check()) {
			return false;
		}
		// Reaching the limit hides the entry only when remove is set; without it, the entry stays
		// displayed at the limit.
		return !(isLimit(counter) && remove);
	}

	/// <summary>
	/// 表示制限のチェック
	/// </summary>
	public bool isLimit(int counter) {
		// With limit 3, counter 2 is below the limit while 3 and above are at it. A limit of 0 is
		// never reached.
		if (limit == 0 || counter < limit) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// 表示最終日
	/// </summary>
	public DateTime? endDate { get { return GetEndDate(); } }

	/// <summary>
	/// 更新日
	/// </summary>
	public DateTime? renewDate { get { return GetRenewDate(); } }

	/// <summary>
	/// JSON Parser
	/// </summary>
	/// <param name="json"></param>
	public bool Parse(JSONObject json) {
		if (!json.IsObject) {
			return JsonTool.Log("must be object");
		}

		// All four fields are required and checked before any is read.
		if (!json.HasField("conditions"))	{ return JsonTool.Log("conditions"); }
		if (!json.HasField("limit"))		{ return JsonTool.Log("limit"); }
		if (!json.HasField("display"))		{ return JsonTool.Log("display"); }
		if (!json.HasField("remove"))		{ return JsonTool.Log("remove"); }

		// A new list is assigned before parsing, so the previous conditions are dropped even when
		// parsing fails.
		conditions_ = new List<Condition>();
		if(!JsonTool.ParseList<Condition>(json["conditions"], ref conditions_))				{ return JsonTool.Log("conditions"); }
		if (!json.GetField(ref limit_, "limit"))		{ return JsonTool.Log("limit"); }
		if (!json.GetField(ref display_, "display"))	{ return JsonTool.Log("display"); }
		if (!json.GetField(ref remove_, "remove"))		{ return JsonTool.Log("remove"); }
		return true;
	}

	/// <summary>
	/// コンバート
	/// </summary>
	public void Write(JsonTool.Writer writer) {
		writer.BeginObject();

		writer.Write<IEnumerable<Condition>>("conditions", conditions);
		writer.Write("limit", limit);
		writer.Write("display", display);
		writer.Write("remove", remove);

		writer.EndObject();
	}

	public override string ToString() {
		if (conditions == null) {
			return "null";
		}
		string tmp = "conditions:";
		foreach(var condition in conditions) {
			tmp += condition.ToString();
		}
		tmp = tmp + ",limit:" + limit.ToString();
		tmp = tmp + ",display:" + display.ToString();
		tmp = tmp + ",remove:" + remove.ToString();
		return tmp;
	}

	/// <summary>
	/// ダンプ
	/// </summary>
	public void Dump(StringBuilder sb, string tab="") {
		// The header is not prefixed with tab; only the detail lines are.
		sb.Append("dmConditionData:");
		if (conditions_ != null) {
			sb.Append("\n");
			foreach (var condition in conditions) {
				sb.Append(tab);
				sb.Append("  cond:");
				sb.Append(condition.ToString());
				sb.Append("\n");
			}
			sb.Append(tab);
			sb.Append("  limit:");
			sb.Append(limit);
			sb.Append("\n");
			sb.Append(tab);
			sb.Append("  display:");
			sb.Append(display);
			sb.Append("\n");
			sb.Append(tab);
			sb.Append("  remove:");
			sb.Append(remove);
			sb.Append("\n");
		} else {
			sb.Append("(null)\n");
		}
	}

	/// <summary>
	/// 表示終了日を取得する
	/// </summary>
	private DateTime? GetEndDate() {
		DateTime? endDate = null;
		if (conditions_ == null) {
			return endDate;
		}
		// Takes the earliest option2 end time among Period, Monthly and Weekly conditions, and
		// returns null when none has one.
		foreach(var condition in conditions_) {
			switch(condition.kind) {
			case Kind.Period:
			case Kind.Monthly:
			case Kind.Weekly:
			{
				if (condition.option2 != null) {
					var tmp = TimeFormatter.Parse(condition.option2);
					if (endDate == null || endDate.Value > tmp) {
						endDate = tmp;
					}
				}
			}
				break;
			}
		}
		return endDate;
	}

	/// <summary>
	/// 更新日時を取得する
	/// </summary>
	public DateTime? GetRenewDate() {
		DateTime? renewDate = null;

		if (conditions_ == null) {
			return renewDate;
		}
		// The end date is folded in once per condition, with the same result each time. Each
		// Monthly, Weekly or Weekday condition then adds its own boundary, and the earliest of all
		// is kept. For example, a Weekly condition whose end lies after the coming Sunday renews
		// on that Sunday.
		foreach(var condition in conditions_) {
			{
				var endDate = GetEndDate();
				if (endDate != null) {
					if (renewDate == null || renewDate.Value > endDate.Value) {
						renewDate = endDate.Value;
					}
				}
			}
			switch(condition.kind) {
			case Kind.Monthly:
			{
				var month = GetMonthEnd();
				if (renewDate == null || renewDate.Value > month) {
					renewDate = month;
				}
			}
				break;
			case Kind.Weekly:
			{
				var week = GetWeekEnd();
				if (renewDate == null || renewDate.Value > week) {
					renewDate = week;
				}
			}
				break;
			case Kind.Weekday:
			{
				int weekday;
				// A missing or non-numeric weekday set adds no boundary.
				if (int.TryParse(condition.option1, out weekday)) {
					var wday = GetWeekdayEnd(weekday);
					if (renewDate == null || renewDate.Value > wday) {
						renewDate = wday;
					}
				}
			}
				break;
			default:
				break;
			}
		}
		return renewDate;
	}

	/// <summary>
	/// 今月の終わりの日を取得する
	/// </summary>
	private DateTime GetMonthEnd() {
		var now = DateTime.Today;
		int year = now.Year;
		int month = now.Month;
		// Returns midnight on the first day of next month, with month 12 rolling over to month 1
		// of the next year.
		if (month < 12) {
			month ++;
		} else {
			year ++;
			month = 1;
		}
		return new DateTime(year, month, 1);
	}

	/// <summary>
	/// 週間単位の終了日を取得する
	/// </summary>
	private DateTime GetWeekEnd() {
		DateTime now = DateTime.Today;
		// The offset is 7 minus the day number (Sunday 0 to Saturday 6), so the result is the
		// coming Sunday at midnight: 1 day ahead on a Saturday and 7 days ahead on a Sunday.
		int dayDiff = (6 - (int)now.DayOfWeek + 1);
		return now.AddDays(dayDiff);
	}

	/// <summary>
	/// それぞれの曜日の終了日を取得する
	/// </summary>
	private DateTime GetWeekdayEnd(int weekday) {
		DateTime now = DateTime.Today;
		int days = 0;
		// Steps from today past consecutive days that are in the set and returns the first day
		// that is not. For example, set 1111100 (Sunday to Thursday) on a Wednesday steps over
		// Wednesday and Thursday and returns Friday at midnight. If today is not in the set, today
		// is returned, and a full set stops after 7 days.
		while(days < 7 && CheckWeekday(now, weekday)) {
			now = now.AddDays(1);
			days++;
		}
		return now;
	}

	public bool Equals(dmConditionData other) {
		// Two null lists are equal and a single null list is not; otherwise the conditions are
		// compared in order with Condition.Equals.
		if (conditions_ == null || other.conditions_ == null) {
			if (conditions_ != other.conditions_) {
				return false;
			}
		} else if (!conditions_.SequenceEqual(other.conditions_)) {
			return false;
		}
		if (limit != other.limit) return false;
		if (display != other.display) return false;
		if (remove != other.remove) return false;
		return true;
	}

	public override bool Equals(object obj) {
		if (obj == null || GetType() != obj.GetType()) {
			return false;
		}
		var typed_obj = obj as dmConditionData;
		return Equals(typed_obj);
	}

	/// <summary>
	/// The hash uses only limit, which equal objects share.
	/// </summary>
	public override int GetHashCode() {
		return limit.GetHashCode();
	}

	/// <summary>
	/// 指定した日付が指定した曜日と一致するかを確認する
	/// </summary>
	static public bool CheckWeekday(DateTime day, int weekday) {
		// weekday is a 7-digit decimal flag set with each place 0 or 1: the millions place is
		// Sunday, then Monday, Tuesday, Wednesday, Thursday and Friday, down to the ones place for
		// Saturday. Places are tested from the top and subtracted once found set. For example,
		// 100010 (Monday and Friday) on a Friday: Monday's place is set but is not today, leaving
		// 10, and Friday's place then matches and returns true.
		DayOfWeek dayOfWork = day.DayOfWeek;
		if (weekday >= 1000000) {
			// 日
			if (dayOfWork == DayOfWeek.Sunday) {
				return true;
			}
			weekday -= 1000000;
		}
		if (weekday >= 100000) {
			// 月
			if (dayOfWork == DayOfWeek.Monday) {
				return true;
			}
			weekday -= 100000;
		}
		if (weekday >= 10000) {
			// 火
			if (dayOfWork == DayOfWeek.Tuesday) {
				return true;
			}
			weekday -= 10000;
		}
		if (weekday >= 1000) {
			// 水
			if (dayOfWork == DayOfWeek.Wednesday) {
				return true;
			}
			weekday -= 1000;
		}
		if (weekday >= 100) {
			// 木
			if (dayOfWork == DayOfWeek.Thursday) {
				return true;
			}
			weekday -= 100;
		}
		if (weekday >= 10) {
			// 金
			if (dayOfWork == DayOfWeek.Friday) {
				return true;
			}
			weekday -= 10;
		}
		if (weekday >= 1) {
			// 土
			if (dayOfWork == DayOfWeek.Saturday) {
				return true;
			}
		}
		return false;
	}
}
