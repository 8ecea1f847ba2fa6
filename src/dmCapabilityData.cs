/*
 * Describes one unlockable capability: its kind, the unit level that unlocks it and a
 * kind-specific payload. Parse reads the kind from "type" and an optional "unit", then creates the
 * matching nested payload class, which reads its own fields from the same flat JSON object. Write
 * mirrors this by putting the payload's fields into that same object. The typed accessors return
 * the payload only when the kind matches, and Dump delegates to whichever payload is present.
 */
using System.Text;

/// <summary>
/// 能力を実行するためのデータ
/// </summary>
public class dmCapabilityData : JsonTool.IJsonConvetable {
	/// <summary>
	/// 能力の実装
	/// </summary>
	public enum Type {
		/// <summary>
		/// Init and StaminaRecover both equal 0, so QuestContinue is 1, Gacha is 2 and Max is 3. A
		/// parsed value of 0 takes the StaminaRecover branches.
		/// </summary>
		Init = 0,

		StaminaRecover = 0,        // スタミナ回復
		QuestContinue,          // クエストコンティニュー
		Gacha,				// ガチャ

		Max,
	}
	private JsonTool.IJsonConvetable data_; // 個別データ
	/// <summary>
	/// Max marks an object that has not been parsed. No payload exists for it, and Dump prints only
	/// the header line.
	/// </summary>
	private Type type_ = Type.Max;          // 能力タイプ
	/// <summary>
	/// Defaults to 1 when "unit" is absent, and Write omits it when it is 1.
	/// </summary>
	private int unit_ = 1;              // 能力解放に必要なユニットレベル
	/// <summary>
	/// ctor
	/// </summary>
	public dmCapabilityData() {}

	/// <summary>
	/// 能力タイプ
	/// </summary>
	public Type type { get { return type_; } }
	public int unit { get { return unit_; } }

	/// <summary>
	/// スタミナ回復オブジェクトの取得
	/// </summary>
	public StaminaRecoverData staminaRecoverData { get { return type == Type.StaminaRecover ? data_ as StaminaRecoverData : null; } }
	/// <summary>
	/// クエスト継続オブジェクトの取得
	/// </summary>
	public QuestContinueData questContinueData { get { return type == Type.QuestContinue ? data_ as QuestContinueData : null; } }
	/// <summary>
	/// ガチャオブジェクトの取得
	/// </summary>
	public GachaData gachaData { get { return type == Type.Gacha ? data_ as GachaData : null; } }

	/// <summary>
	/// CapabilityData のクラス名とステート変数文字
	/// </summary>
	/// <returns></returns>
	public override string ToString() {
		return "dmCapabilityData:" + type.ToString() + "/" + unit.ToString();
	}

	/// <summary>
	/// ダンプする
	/// </summary>
	public string Dump() {
		var sb = new StringBuilder();
		Dump(sb);
		return sb.ToString();
	}

	/// <summary>
	/// ダンプする
	/// </summary>
	public void Dump(StringBuilder sb, string tab="") {
		sb.Append(tab);
		sb.Append(ToString());
		sb.Append("\n");
		// Max has no case, so nothing beyond the header is dumped for it.
		switch(type) {
		case Type.StaminaRecover:
			staminaRecoverData.Dump(sb, tab);
			break;
		case Type.QuestContinue:
			questContinueData.Dump(sb, tab);
			break;
		case Type.Gacha:
			gachaData.Dump(sb, tab);
			break;
		}
	}

	/// <summary>
	/// JSON Parser
	/// </summary>
	/// <param name="json"></param>
	public bool Parse(JSONObject json) {
		if (!json.IsObject) {
			return JsonTool.Log("must be object");
		}

		//
		// 能力の特定
		//
		if (!json.HasField("type")) {
			return JsonTool.Log("type field not found");
		}
		if (!JsonTool.TryParse(json["type"], ref type_)) {
			return JsonTool.Log("type format broken");
		}

		//
		// 解放するユニットレベル
		//
		if (json.HasField("unit")) {
			if (!json.GetField(ref unit_, "unit")) {
				return JsonTool.Log("unit broken");
			}
		} else {
			unit_ = 1;
		}

		//
		// 能力の生成と取得
		//
		data_ = null;
		// Only the three real kinds get a payload. Max leaves data_ null, and the parse fails.
		switch (type) {
		case Type.StaminaRecover:
			data_ = new StaminaRecoverData();
			break;
		case Type.QuestContinue:
			data_ = new QuestContinueData();
			break;
		case Type.Gacha:
			data_ = new GachaData();
			break;

		}
		if(data_ == null) {
			return false;
		}

		// The payload reads from the same object as "type" and "unit", so its fields sit beside
		// them in the JSON.
		return
			data_.Parse(json)
		;
	}

	/// <summary>
	/// コンバート
	/// </summary>
	public void Write(JsonTool.Writer writer) {
		writer.BeginObject();

		writer.Write("type", type.ToString());
		// Omitted when 1 so that the default in Parse restores it.
		if (unit_ != 1) {
			writer.Write("unit", unit_);
		}
		if (data_ != null) {
			data_.Write(writer);
		}

		writer.EndObject();
	}


	/// <summary>
	/// スタミナ回復
	/// </summary>
	public class StaminaRecoverData : JsonTool.IJsonConvetable {
		public float ratio;
		public int fix;

		/// <summary>
		/// ctor
		/// </summary>
		public StaminaRecoverData() {}

		/// <summary>
		/// 回復量の計算
		/// </summary>
		/// <param name="max">参照するスタミナの最大値</param>
		/// <returns>回復量</returns>
		public int CalcRecover(int max) {
			// Adds a fixed amount to the floor of the scaled maximum. For example, max 100 with
			// ratio 0.25 and fix 5 gives 25 + 5 = 30.
			return (int)System.Math.Floor(max * ratio) + fix;
		}

		/// <summary>
		/// JSON Parser
		/// </summary>
		/// <param name="json"></param>
		public bool Parse(JSONObject json) {
			if (!json.IsObject) {
				return false;
			}

			// Each field defaults to 0 when it cannot be read, so an object with neither field
			// yields a recovery of 0. Only a non-object input fails.
			if (!json.GetField(ref ratio, "ratio")) {
				ratio = 0;
			}
			if (!json.GetField(ref fix, "fix")) {
				fix = 0;
			}
			return true;
		}

		/// <summary>
		/// コンバート
		/// </summary>
		public void Write(JsonTool.Writer writer) {
			// There is no BeginObject here, so the fields go into the object opened by the outer
			// Write.
			writer.Write("ratio", ratio);
			writer.Write("fix", fix);
		}

		/// <summary>
		/// ダンプする
		/// </summary>
		public void Dump(StringBuilder sb, string tab="") {
			sb.Append(tab + "  ratio:" + ratio.ToString() + "\n");
			sb.Append(tab + "  fix  :" + fix.ToString() + "\n");
		}
	}

	/// <summary>
	/// クエスト継続
	/// </summary>
	public class QuestContinueData : JsonTool.IJsonConvetable {
		/// <summary>
		/// ctor
		/// </summary>
		public QuestContinueData() { }

		/// <summary>
		/// JSON Parser
		/// </summary>
		/// <param name="json"></param>
		public bool Parse(JSONObject json) {
			// This kind has no fields of its own, so any input is accepted.
			return true;
		}

		/// <summary>
		/// コンバート
		/// </summary>
		public void Write(JsonTool.Writer writer) {}

		/// <summary>
		/// ダンプする
		/// </summary>
		public void Dump(StringBuilder sb, string tab="") {}
	}


	/// <summary>
	/// ガチャ
	/// </summary>
	public class GachaData : JsonTool.IJsonConvetable {
		/// <summary>
		/// Null means no specific id, which Dump shows as ALL.
		/// </summary>
		string id;
		public int number;		// 消費数、1以上
		public System.Collections.Generic.HashSet<dmSummonData.Policy> policy;	// 条件 null:なし

		/// <summary>
		/// ctor
		/// </summary>
		public GachaData() { }

		/// <summary>
		/// JSON Parser
		/// </summary>
		/// <param name="json"></param>
		public bool Parse(JSONObject json) {
			if (!json.IsObject) {
				return false;
			}

			// id
			if (json.HasField("id")) {
				if (!json.GetField(ref id, "id")) {
					return false;
				}
			} else {
				id = null;
			}

			// number
			if (json.HasField("number")) {
				if (!json.GetField(ref number, "number")) {
					return false;
				}
			} else {
				// Defaults to 1 when absent.
				number = 1;
			}

			// policy
			if (json.HasField("policy") && !json["policy"].IsNull) {
				policy = new System.Collections.Generic.HashSet<dmSummonData.Policy>();
				JSONObject obj = json["policy"];
				if (obj.IsString) {
					// OnceDay is only an initial value for the ref argument; TryParse either
					// overwrites it or the parse fails.
					dmSummonData.Policy tmp = dmSummonData.Policy.OnceDay;
					if (!JsonTool.TryParse(obj, ref tmp)) {
						return JsonTool.Log("policy: " + obj.ToString());
					}
					policy.Add(tmp);
				} else if (obj.IsArray) {
					foreach (var item in obj.list) {
						dmSummonData.Policy tmp = dmSummonData.Policy.OnceDay;
						if (!item.IsString) {
							return JsonTool.Log("policy: " + obj.ToString());
						}
						if (!JsonTool.TryParse(item, ref tmp)) {
							return JsonTool.Log("policy: " + obj.ToString());
						}
						policy.Add(tmp);
					}
				} else {
					return JsonTool.Log("policy: " + obj.ToString());
				}
			} else {
				policy = null;
			}
			return true;
		}

		/// <summary>
		/// コンバート
		/// </summary>
		public void Write(JsonTool.Writer writer) {
			// id and policy are omitted when null, so parsing the output restores the same
			// defaults.
			if (id != null) {
				writer.Write("id", id);
			}
			writer.Write("number", number);
			if (policy != null) {
				writer.Write("policy", policy);
			}
		}

		/// <summary>
		/// ダンプする
		/// </summary>
		public void Dump(StringBuilder sb, string tab="") {
			sb.Append(tab + "  id:" + (id == null ? "ALL" : id) + "\n");
			sb.Append(tab + "  number:" + number.ToString() + "\n");
			if (policy != null) {
				bool bFirst = true;
				sb.Append(tab);
				sb.Append("  policy:");
				foreach(var item in policy) {
					if (bFirst) {
						bFirst = false;
					} else {
						sb.Append(",");
					}
					sb.Append(item);
				}
				sb.Append("\n");
			}
		}
	}
}
