/*
 * Describes one master skill: display text, asset names, abilities, a trigger, cost coefficients,
 * growth level and exp, and optional sound and hit-effect resources. Parse fills an instance from
 * a JSON spec and fills gaps from other fields: prefab, bundle, icon and illust from id, and the
 * range icon and target area from the parsed abilities, which is why abilities are read first.
 * Write emits the spec back, while ParseOption and WeiteOption move only level and exp, matched by
 * no. cost turns the coefficients and level into a cost for a count, and equality and hashing use
 * no alone.
 */
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;

//=============================================================================
// マスタースキルデータ
//=============================================================================
public class dmMasterSkillData : JsonTool.IJsonConvetable
{
	public enum TargetArea
	{
		Floor,
		Chara,
		Enemy,
		Friend,
		Daemon,
		Gimmick,
		Circle,
		Monster,
		Obstacle,
		Space,
	}
	public enum RangeIcon
	{
		AllFriend,      // 味方全体
		AllEnemy,       // 敵全体
		RangeFriend,    // 味方範囲
		RangeEnemy,     // 敵範囲
		OneFriend,      // 味方単体
		OneEnemy,       // 敵単体
		Special,        // 特殊
	}
	public enum EffectPos
	{
		Cursor,
		Screen,
	}
	// 識別用
	public int		no;
	public string	id;

	// プレイヤー表示用
	public string	name;	// 名称
	public string	ruby;
	public string	explain;// 説明文
	public string	bundle;	// 演出で使用するバンドル名
	public string	prefab;	// 演出で使用するプレハブ
	public string	illust;	// カードイラスト名
	public string	icon;	// カード用アイコン名
	public RangeIcon rangeicon;	// 範囲アイコン
	/// <summary>
	/// Enemy is only the value of a new object; Parse does not reset it before deriving the area
	/// from abilities, so that derivation starts from whatever is already here.
	/// </summary>
	public TargetArea targetArea = TargetArea.Enemy;

	// 演出指定
	public string deck_bundle_name	{ get { return deck_asset_name + ".bundle"; } }
	/// <summary>
	/// Needs a non-null id; Parse leaves id null when the spec has none or an empty one, and
	/// reading these then throws. E.g. id "Fire01" gives "deck_fire01.bundle".
	/// </summary>
	public string deck_asset_name	{ get { return "deck_" + id.ToLower(); } }
	public string icon_bundle_name	{ get { return icon_asset_name + ".bundle"; } }
	public string icon_asset_name	{ get { return "ic_" + id.ToLower(); } }

	// コスト
	public int cost(int count)
	{
		// The squared term is added unrounded, the per-count coefficient and the fixed term are
		// each reduced by level and rounded up, then the sum is clamped to at least 1 and floored.
		// E.g. div2 0.5, div1 2, fixed 3, level1 0.5, level0 1, level 3, count 2: 2 + 2*ceil(1) +
		// ceil(1) = 5. At level 0, (level - 1) is -1, so the level terms add to the cost instead.
		float value = 0;
		if (cost_div2 != 0)
		{
			value = (count * count) * cost_div2;
		}
		value += count * Mathf.CeilToInt(cost_div1 - (cost_level1 * (level - 1)));
		value += Mathf.CeilToInt(cost_fixed - (cost_level0 * (level - 1)));
		if (value < 1)
		{
			value = 1;
		}
		return Mathf.FloorToInt(value);
	}
	// コスト計算変数（x:カード枚数、0:定数）
	public float		cost_div2;		// x^2 * x
	public float		cost_div1;		// x   * x
	public float		cost_fixed;		// 0   * x
	
	// レベル毎のコスト変化値
	public float cost_level1;
	public float cost_level0;
	
	// マスタースキルの浸透度
	public int level = 0;
	public int exp = 0;

	// 能力
	public List<dmAbilityData>	abilities	= new List<dmAbilityData>();

	// 発動条件
	public dmTriggerData		trigger		= new dmTriggerData();

	public EffectPos			effectPos;	// 演出の座標

	// SE
	public dmAudioResourceData	se;

	// エフェクト
	public dmResourceData		hiteffect;	// ヒットエフェクト

	// 演出を破棄
	public void ClearObject()
	{
		// The checks matter because Parse sets se and hiteffect to null when the spec lacks them.
		if (se != null) se.ClearObject();
		if (hiteffect != null) hiteffect.ClearObject();
	}

	// Object overrides.
	public override bool Equals(System.Object obj)
	{
		if (obj == null || GetType() != obj.GetType())
			return false;   // キャストできない場合はfalseを返す
		
		dmMasterSkillData target = (dmMasterSkillData)obj;
		// Equal whenever no matches, whatever else differs, in line with GetHashCode returning no.
		return (no.Equals(target.no));
	}

	public bool Equals(dmMasterSkillData other)
	{
		// Unlike Equals(object), this skips the exact-type check, so an instance of a derived type
		// can compare equal here.
		if (other == null) return false;
		return no.Equals(other.no);
	}
	
	public override int GetHashCode()
	{
		return no;
	}

	public override string ToString()
	{
		StringBuilder sb = new StringBuilder();

		sb.Append("dmMasterSkillData:");
		sb.Append(no);
		if (id != null)
		{
			sb.Append(":");
			sb.Append(id);
		}
		sb.Append(':');
		sb.Append(name);
		return sb.ToString();
	}

	public string Dump()
	{
		StringBuilder sb = new StringBuilder();
		Dump(sb, string.Empty);
		return sb.ToString();
	}

	public void Dump(StringBuilder sb, string tab = "")
	{
		sb.Append(tab);
		sb.Append(ToString());
		sb.Append("\n");

		tab += "  ";
		sb.Append(tab);
		sb.Append("explain:");
		sb.Append(explain);
		sb.Append("\n");
		sb.Append(tab);
		sb.Append("bundle:");
		sb.Append(bundle);
		sb.Append("\n");
		sb.Append(tab);
		sb.Append("prefab:");
		sb.Append(prefab);
		sb.Append("\n");
		sb.Append(tab);
		sb.Append("illust:");
		sb.Append(illust);
		sb.Append("\n");
		sb.Append(tab);
		sb.Append("icon:");
		sb.Append(icon);
		sb.Append("\n");
		
		sb.Append(tab);
		sb.Append("rangeicon:");
		sb.Append(rangeicon);
		sb.Append("\n");

		sb.Append(tab);
		sb.Append("targetArea:");
		sb.Append(targetArea.ToString());
		sb.Append("\n");
		
		foreach (dmAbilityData ability in abilities)
		{
			sb.Append(tab);
			sb.Append(ability.ToString());
			sb.Append("\n");
		}
		
		if (trigger != null && trigger.conds.Count > 0)
		{
			sb.Append(tab);
			sb.Append("trigger:");
			sb.Append(trigger.ToString());
			sb.Append("\n");
		}
		sb.Append(tab);
		sb.Append("cost:");
		// Zero coefficients are left out, so div2 0, div1 2, fixed 3 prints "2 * n + 3"; the fixed
		// term is always printed.
		if (cost_div2 != 0)
		{
			sb.Append(cost_div2);
			sb.Append(" * n ^ 2 + ");
		}
		if (cost_div1 != 0)
		{
			sb.Append(cost_div1);
			sb.Append(" * n + ");
		}
		sb.Append(cost_fixed);
		sb.Append("\n");

		sb.Append(tab);
		sb.Append("level decrease: div1[");
		sb.Append(cost_level1);
		sb.Append("], div0[");
		sb.Append(cost_level0);
		sb.Append("]\n");

		sb.Append(tab);
		sb.Append("EffectPos:");
		sb.Append(effectPos);
		sb.Append("\n");
		
		if (se != null)
		{
			sb.Append(tab);
			sb.Append("se:");
			sb.Append(se.ToString());
			sb.Append("\n");
		}
		if (hiteffect != null)
		{
			sb.Append(tab);
			sb.Append("hiteffect:");
			sb.Append(hiteffect.ToString());
			sb.Append("\n");
		}
	}
	
	//-------------------------------------------------------------------------
	// Json変換
	//-------------------------------------------------------------------------
	public bool Parse( JSONObject json )
	{
		// Required keys and their types are checked before any field changes, so a spec failing
		// here leaves the object as it was; a failure after this point can leave it partly
		// updated.
		if (json.IsObject == false) return false;
		if (json.HasField("no") == false) return false;
		if (json.HasField("name") == false) return false;
		if (json.HasField("explain") == false) return false;
		if (json.HasField("abilities") == false) return false;
		
		if (json["no"].IsNumber == false) return false;
		if (json["name"].IsString == false) return false;
		if (json["explain"].IsString == false) return false;
		if (json["abilities"].IsArray == false) return false;

		if (json.HasField("id"))
		{
			if (!json.GetField(ref id, "id", (JSONObject.FieldNotFound)null))
			{
				return false;
			}
			// An empty id counts as absent, so later defaults do not build names from it.
			if (string.IsNullOrEmpty(id))
			{
				id = null;
			}
		}
		else
		{
			id = null;
		}
		
		if (!json.GetField(ref prefab, "prefab", (JSONObject.FieldNotFound)null))
		{
			prefab = null;
		}
		// A missing or empty prefab falls back to id, and only afterwards is the literal "null"
		// cleared, so a spec can write "null" to have no prefab even when id is set.
		if (string.IsNullOrEmpty(prefab) && id != null)
		{
			prefab = id;
		}
		if (prefab == "null")
		{
			prefab = null;
		}

		bundle = null;
		if (!json.GetField(ref bundle, "bundle", (JSONObject.FieldNotFound)null))
		{
			bundle = null;
		}
		// Bundle falls back to the lowercased prefab, then the lowercased id, and the spec is
		// rejected when prefab and id are both null. E.g. id "Fire01" with no prefab or bundle
		// gives prefab "Fire01" and bundle "fire01".
		if (string.IsNullOrEmpty(bundle))
		{
			if (prefab != null)
			{
				bundle = prefab.ToLower();
			}
			else if (id != null)
			{
				bundle = id.ToLower();
			}
			else
			{
				return false;
			}
		}
		
		// Cost, level, exp, ruby, abilities and trigger are reset before the optional keys are
		// read, so values from an earlier Parse on the same object do not carry over when a key is
		// absent.
		no = (int)json["no"].i;
		name = json["name"].str;
		ruby = string.Empty;
		this.explain = json["explain"].str;
		abilities.Clear();
		
		// "trigger"はALL、つまり未チェックであるように初期化する
		trigger.Reset(true);

		cost_div2 = 0;
		cost_div1 = 0;
		cost_fixed = 0;

		cost_level1 = 0;
		cost_level0 = 0;

		level = 0;
		exp = 0;

		// オプション
		if (json.HasField("ruby") && !json.GetField(ref ruby, "ruby", (JSONObject.FieldNotFound)null)) return false;
		if (json.HasField("level") && !json.GetField(ref level, "level", (JSONObject.FieldNotFound)null)) return false;
		if (json.HasField("exp") && !json.GetField(ref exp, "exp", (JSONObject.FieldNotFound)null)) return false;
		// An unreadable, empty or missing icon becomes "ic_" plus id, keeping id's case unlike
		// icon_asset_name; with a null id this is just "ic_". An unreadable illust, by contrast,
		// rejects the spec.
		if (json.HasField("icon"))
		{
			if (!json.GetField(ref icon, "icon", (JSONObject.FieldNotFound)null))
			{
				icon = null;
			}
			if (string.IsNullOrEmpty(icon))
			{
				icon = "ic_" + id;
			}
		}
		else
		{
			icon = "ic_" + id;
		}
		if (json.HasField("illust"))
		{
			if (!json.GetField(ref illust, "illust", (JSONObject.FieldNotFound)null))
			{
				return false;
			}
			if (string.IsNullOrEmpty(illust))
			{
				illust = "deck_" + id;
			}
		}
		else
		{
			illust = "deck_" + id;
		}

		if (!JsonTool.ParseList(json["abilities"], ref abilities)) return false;

		if (json.HasField("trigger"))
		{
			// A JSON null trigger is treated as absent and keeps the reset state.
			if (json["trigger"].IsNull == false)
			{
				if (!trigger.Parse(json["trigger"])) return false;
				if (trigger.op == dmTriggerData.Op.Null)
				{
					// "trigger:{}"の特例記述は指定しないことと同じ
					trigger.Reset(true);
				}
			}
		}
		if (json.HasField("cost_div2"))
		{
			if (json["cost_div2"].IsNumber == false) return false;
			cost_div2 = json["cost_div2"].f;
		}
		if (json.HasField("cost_div1"))
		{
			if (json["cost_div1"].IsNumber == false) return false;
			cost_div1 = json["cost_div1"].f;
		}
		if (json.HasField("cost_fixed"))
		{
			if (json["cost_fixed"].IsNumber == false) return false;
			cost_fixed = json["cost_fixed"].f;
		}
		// Read after cost_fixed, so "cost" wins when both keys exist; Write emits the fixed term
		// under "cost".
		if (json.HasField("cost"))
		{
			if (json["cost"].IsNumber == false) return false;
			cost_fixed = json["cost"].f;
		}
		if (json.HasField("cost_level1"))
		{
			if (json["cost_level1"].IsNumber == false) return false;
			cost_level1 = json["cost_level1"].f;
		}
		if (json.HasField("cost_level0"))
		{
			if (json["cost_level0"].IsNumber == false) return false;
			cost_level0 = json["cost_level0"].f;
		}
		
		// 範囲アイコン
		if (json.HasField("rangeicon"))
		{
			if (!JsonTool.TryParse(json["rangeicon"], ref rangeicon)) return false;
		}
		else
		{
			// Must come after the abilities are parsed, since the default is derived from the last
			// ability.
			rangeicon = GetDefaultRangeIcon();
		}

		// ターゲットエリア
		if (json.HasField("TargetArea"))
		{
			if (!JsonTool.TryParse(json["TargetArea"], ref targetArea)) return false;
		}
		else
		{
			// range/sideから適切な値を決定する
			foreach (dmAbilityData ability in abilities)
			{
				// Keeps the widest area seen across all abilities: Floor outranks Chara, which
				// outranks Friend, Enemy and Obstacle, and among those three the latest ability
				// wins. Ranges and sides not listed leave the value unchanged. E.g. starting from
				// Enemy, abilities with sides Friend then Any give Chara, and a Map ability
				// anywhere gives Floor.
				switch (ability.range)
				{
				case dmAbilityData.Range.Floor:
				case dmAbilityData.Range.Map:
					targetArea = TargetArea.Floor;
					break;
					
				case dmAbilityData.Range.Self:
				case dmAbilityData.Range.Forward1:
				case dmAbilityData.Range.Forward2:
				case dmAbilityData.Range.Forward3:
				case dmAbilityData.Range.Forward4:
				case dmAbilityData.Range.Forward5:
				case dmAbilityData.Range.Cone:
				case dmAbilityData.Range.Wide1:
				case dmAbilityData.Range.Wide2:
				case dmAbilityData.Range.Wide3:
				case dmAbilityData.Range.Wide4:
				case dmAbilityData.Range.Wide5:
				case dmAbilityData.Range.Round:
					switch (ability.side)
					{
					case dmAbilityData.Side.All:
						targetArea = TargetArea.Floor;
						break;

					case dmAbilityData.Side.Any:
					case dmAbilityData.Side.Both:
						if (targetArea != TargetArea.Floor) targetArea = TargetArea.Chara;
						break;
						
					case dmAbilityData.Side.Friend:
						if (targetArea != TargetArea.Floor && targetArea != TargetArea.Chara) targetArea = TargetArea.Friend;
						break;
						
					case dmAbilityData.Side.Enemy:
						if (targetArea != TargetArea.Floor && targetArea != TargetArea.Chara) targetArea = TargetArea.Enemy;
						break;
						
					case dmAbilityData.Side.Obstacle:
						if (targetArea != TargetArea.Floor && targetArea != TargetArea.Chara) targetArea = TargetArea.Obstacle;
						break;
					}
					break;
				}
			}
		}
		
		// 演出の座標
		if (json.HasField("effectPos"))
		{
			if (!JsonTool.TryParse(json["effectPos"], ref effectPos)) return JsonTool.Log("effectPos",false);
		}
		else
		{
			effectPos = EffectPos.Cursor;
		}
		
		if (json.HasField("se"))
		{
			se= new dmAudioResourceData(null,null,null);
			if (!se.Parse(json["se"],"se/",null)) return JsonTool.Log("se",false);
		}
		else
		{
			se= null;
		}
		
		// A hiteffect that fails IsValidResourceJson is treated as absent, while an se that fails
		// to parse rejects the spec.
		if (json.HasField("hiteffect") && dmResourceData.IsValidResourceJson(json["hiteffect"]))
		{
			hiteffect= new dmResourceData();
			if (!hiteffect.Parse(json["hiteffect"], "effect/", "common")) return JsonTool.Log("hiteffect",false);
		}
		else
		{
			hiteffect= null;
		}

		return true;
	}

	public void Write(JsonTool.Writer writer)
	{
		// Writes prefab and bundle as resolved by Parse and leaves out icon, illust, rangeicon,
		// TargetArea, level and exp, so the next Parse derives the first four again and sets level
		// and exp to 0; those two travel through WeiteOption.
		writer.BeginObject();
		writer.Write("no", no);
		if (id != null)
		{
			writer.Write("id", id);
		}
		writer.Write("name", name);
		writer.Write("ruby", ruby);
		writer.Write("bundle", bundle);
		writer.Write("prefab", prefab);
		writer.Write("explain", explain);
		writer.Write("abilities", abilities);

		if (trigger != null)
		{
			writer.Write("trigger");
			trigger.Write(writer);
		}

		if (cost_div2 != 0)
		{
			writer.Write("cost_div2", cost_div2);
		}
		if (cost_div1 != 0)
		{
			writer.Write("cost_div1", cost_div1);
		}
		// Zero terms are skipped; Parse reads a missing key as 0, so the value survives a round
		// trip.
		if (cost_fixed != 0)
		{
			writer.Write("cost", cost_fixed);
		}
		if (cost_level1 != 0)
		{
			writer.Write("cost_level1", cost_level1);
		}
		if (cost_level0 != 0)
		{
			writer.Write("cost_level0", cost_level0);
		}
		writer.Write("effectPos", effectPos);

		if (se != null)
		{
			writer.Write("se", se);
		}
		if (hiteffect != null)
		{
			writer.Write("hiteffect", hiteffect);
		}
		writer.EndObject();
	}

	// オプションデータの解析
	public bool ParseOption(JSONObject json)
	{
		// Applies saved growth to a skill already loaded by Parse: a record whose no differs is
		// rejected before level is touched, and a missing exp keeps the current value.
		if (json.IsObject == false) return false;
		if (json.HasField("no") == false) return false;
		if (json.HasField("level") == false) return false;
		
		int dmy = 0;
		if (json.GetField(ref dmy, "no", (JSONObject.FieldNotFound)null) == false ) return false;
		if (dmy != no)
		{
			return false;
		}

		if (json.GetField(ref level, "level", (JSONObject.FieldNotFound)null) == false ) return false;
		if (json.HasField("exp"))
		{
			if (json.GetField(ref exp, "exp", (JSONObject.FieldNotFound)null) == false ) return false;
		}
		return true;
	}

	// オプションデータの書き出し
	public void WeiteOption(JsonTool.Writer writer)
	{
		// １つも育てていないマスタースキルは記録対象外
		if (level == 0) return;

		writer.BeginObject();
		writer.Write("no", no);
		writer.Write("level", level);
		writer.Write("exp", exp);
		writer.EndObject();
	}

	private string GetFormattedString()
	{
		return dmAbilityData.FormatString(explain, abilities, level, 100);
	}

	public string formattedExplain { get { return GetFormattedString(); } }

	private RangeIcon GetDefaultRangeIcon()
	{
		// Only the last ability decides the icon, and with no abilities it is Special. E.g. a last
		// ability Forward3 with rangeMaxDist 2 and side Enemy gives RangeEnemy, rangeMaxDist 1
		// with side Friend gives OneFriend, and any other side gives Special. Self gives OneFriend
		// whatever the side.
		if (abilities.Count < 1)
		{
			return RangeIcon.Special;
		}
		
		dmAbilityData lastAbility = abilities[abilities.Count - 1];
		switch (lastAbility.range)
		{
		case dmAbilityData.Range.Floor:
		case dmAbilityData.Range.Map:
			if (lastAbility.side == dmAbilityData.Side.Enemy)
			{
				return RangeIcon.AllEnemy;
			}
			else if (lastAbility.side == dmAbilityData.Side.Friend)
			{
				return RangeIcon.AllFriend;
			}
			else
			{
				return RangeIcon.Special;
			}
			
		case dmAbilityData.Range.Forward1:
		case dmAbilityData.Range.Forward2:
		case dmAbilityData.Range.Forward3:
		case dmAbilityData.Range.Forward4:
		case dmAbilityData.Range.Forward5:
			if (lastAbility.rangeMaxDist > 1)
			{
				if (lastAbility.side == dmAbilityData.Side.Enemy)
				{
					return RangeIcon.RangeEnemy;
				}
				else if (lastAbility.side == dmAbilityData.Side.Friend)
				{
					return RangeIcon.RangeFriend;
				}
			}
			else
			{
				if (lastAbility.side == dmAbilityData.Side.Enemy)
				{
					return RangeIcon.OneEnemy;
				}
				else if (lastAbility.side == dmAbilityData.Side.Friend)
				{
					return RangeIcon.OneFriend;
				}
			}
			return RangeIcon.Special;
			
		case dmAbilityData.Range.Cone:
		case dmAbilityData.Range.Wide1:
		case dmAbilityData.Range.Wide2:
		case dmAbilityData.Range.Wide3:
		case dmAbilityData.Range.Wide4:
		case dmAbilityData.Range.Wide5:
		case dmAbilityData.Range.Round:
			if (lastAbility.side == dmAbilityData.Side.Enemy)
			{
				return RangeIcon.RangeEnemy;
			}
			else if (lastAbility.side == dmAbilityData.Side.Friend)
			{
				return RangeIcon.RangeFriend;
			}
			else
			{
				return RangeIcon.Special;
			}

		case dmAbilityData.Range.Self:
			return RangeIcon.OneFriend;

		default:
			return RangeIcon.Special;
		}
	}
}
