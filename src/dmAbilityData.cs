/*
 * Holds one ability or skill effect loaded from JSON and answers the questions combat code asks
 * about it: which sides and characters it may affect, which grid cells it covers, how far it
 * knocks back, and what value, ratio and life counter it yields at a given level. Parse fills the
 * fields from a JSONObject and resets the type-specific ones on each call, and Write emits a
 * matching object. Clone and the two Equals overloads copy and compare the same parsed field set.
 * ListupRange builds cells as if the user faced down, then turns them with PreRotate and Rotate.
 * SortOrder returns a comparer that orders cells outward for the same four facings, and
 * FormatString puts computed values into description text.
 */
using System.Collections.Generic;
using System.Text;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using Quest;


//! スキルなどの効果、能力特性データ
public class dmAbilityData : JsonTool.IJsonConvetable , System.ICloneable
{
	/// <summary>
	/// Sides are matched pairwise in GetIsTargetSide. Allies behaves exactly as Friend there, and
	/// Any has no case, so isTargetSide rejects every target for an ability whose side is Any.
	/// </summary>
	public enum Side : int {
		All = 0, // 全員
		Any,     // 全員
		Friend,
		Enemy,
		Both,
		Obstacle,
		Allies,   // 味方（Friendと同じ対象）
	}
	/// <summary>
	/// In ListupRange, Floor and Map give a null list and Self gives only the origin. Round and
	/// Around give the same unrotated square ring. The Forward, Cone and Wide shapes are built
	/// facing down and then rotated.
	/// </summary>
	public enum Range : int {
		Self = 0,
		Forward1,
		Forward2,
		Forward3,
		Forward4,
		Forward5,
		Cone,
		Wide1,
		Wide2,
		Wide3,
		Wide4,
		Wide5,
		Round,
		Floor,
		Map,	//!< 全員
		Around,	//!< 自分の周囲（Roundと同じ範囲）
		None,	//!< 範囲指定なし
	}
	// 攻撃特性属性
	public enum AttackAttr : int {
		WallThrough,		//!< 壁を無視できる
		WallBroken,			//!< 壁を壊せる
		Healing,			//!< 回復する
		AttackCancel,		//!< 攻撃キャンセル
		Knockback1,			//!< 1マス吹き飛ばし
		Knockback2,			//!< 2マス吹き飛ばし
		Knockback3,			//!< 3マス吹き飛ばし
		Knockback4,			//!< 4マス吹き飛ばし
		Knockback5,			//!< 5マス吹き飛ばし
		AntiAir,			//!< 対空
		AntiGround,			//!< 対地
		/// <summary>
		/// Max is a bound, not a property. SetAttackAttr ignores it and anything above it, and
		/// ParseAttr uses it only as the starting value before TryParse.
		/// </summary>
		Max,
	}
	/// <summary>
	/// Parse sets Always when the awakeTiming key is absent.
	/// </summary>
	public enum AwakeTiming : int {
		Always = 0,	//!<常時発動
		Summon,		//!<召喚した時
		Attack,			//!<基礎から攻撃した時
		Hit,		//!<攻撃をヒットした時
		Defence,	//!<基礎が攻撃された時
		Kill,		//!<攻撃によって敵基礎を壊した時
		Dead,		//!<撃破された時
		Use,		//!<限定召喚の時
	}
	public enum Target : int {
		All = 0,
		One,
	}
	public enum Wide : int {
		Single = 0, // 単体
		Wide,
	}

	/// <summary>
	/// Parse requires calc for Attack, Mana and SkillGauge. RecastCycle and PopCycle have no case
	/// in Parse or Write, so their value fields stay at the reset zero.
	/// </summary>
	public enum Type : int {
		Attack = 0,	//!< 攻撃
		AddBuff,
		DelBuff,
		Create,
		Mana,
		Knockback,
		SkillGauge,
		RecastCycle,
		PopCycle,
		GuideStone,
		Other,
	}

	/// <summary>
	/// CalcValue has cases for Multiple, Add and Fix only, so Mul returns the level-scaled base
	/// unchanged. Parse defaults Knockback abilities to Fix and resets every other type to Multiple
	/// first.
	/// </summary>
	public enum Calc : int {
		Multiple = 0, // 現行のATK * (coef + ratio) + fixed
		Add,          // リスペクトベース (ATK + add) * (1 + ratio) + fix
		Fix,          // WSや奥義HITなど　fix * (1 + ratio) + fix
		Mul,          // 値をそのまま返す（使う側で倍率として掛ける）
	}


	/// <summary>
	/// Parse requires this. ResolveDivision replaces the value Inherit with the owner's division.
	/// </summary>
	public dmElementData.DivisionType	division;
	public Type	type = Type.Attack;
	public AwakeTiming	awakeTiming = AwakeTiming.Always;
	/// <summary>
	/// These three feed CalcRatio: fixedRatio + coefRatio * (level - 1), plus bonusRatio at or
	/// above max level. Parse also accepts the keys ratio, ratioCoef and ratioBonus, and defaults
	/// to 1, 0 and 0.
	/// </summary>
	public float	fixedRatio = 1.0f;	//!$////////////< 倍率, 修正 ATK * coef + ratio
	public float	coefRatio = 0;		//!$////////////< 倍率 LVUP補正係数
	public float	bonusRatio = 0;		//!$////////////< 倍率 初期化ボーナス

	/// <summary>
	/// Parse and MakeTags split tag strings: names that TryString2Division recognises go to divtags
	/// and the rest come here. Parse creates each set only when it has an entry to add.
	/// </summary>
	public HashSet<string> tags = null;		//!< 有効になるタグ、nullはすべて
	public HashSet<dmElementData.DivisionType> divtags = null;	// 有効な守護契約者
	/// <summary>
	/// 0 means no element condition. A non-zero value is compared with the element number passed to
	/// isContainTags.
	/// </summary>
	public int elemtag = 0;					// 有効な基礎
	//!< トリガーリスト
	public dmTriggerData	trigger = new dmTriggerData();
	public Side	side = Side.Friend;
	public Range	range = Range.Self;
	/**
	 * 射程距離
	 * 自分の場合は0指定
	 * スペシャル範囲指定の時も0
	 * 
	 * 縦一直線の場合はmaxで指定
	 * 円の場合も半径
	 * 広がるやつはライフルで広がる最大まで
	 * 
	 * 正方形の場合
	 * 3x3 1 2
	 * 5x5 2 3
	 * 7x7 3 4
	 * ・
	 */
	public int rangeMaxDist = 1;
	/// <summary>
	/// Parse defaults min to 1 when absent, which leaves out the user's own cell unless min is 0. A
	/// min greater than max makes the ListupRange loops add no cells, so the list comes back empty.
	/// </summary>
	public int rangeMinDist = 1;
	public Target	target = Target.All;
	public Wide	wide = Wide.Single;

	public Calc	calc = Calc.Multiple;
	/// <summary>
	/// This can be null after Parse, because ParseAttr turns an empty set into null. Every reader
	/// in this class checks for null first.
	/// </summary>
	public HashSet<AttackAttr>	attr = new HashSet<AttackAttr>();
	/// <summary>
	/// -1 means not computed; GetKnockbackDistance fills it from attr on first use. SetAttackAttr,
	/// ResetAttackAttr and Parse clear it, so edits made straight to the public attr set keep the
	/// earlier value.
	/// </summary>
	private int knockbackDistance_ = -1;

	/// <summary>
	/// Parse resets all three to 0 before its type switch. Only the Attack, Mana, SkillGauge,
	/// Create, Knockback and GuideStone cases read them from JSON.
	/// </summary>
	public float	fixedValue = 0f;	//!$//////////////< 効果値 fixedValue + ((Lv - 1) * coefValue) + (maxLv ? bonusValue : 0)
	public float	coefValue = 0f;		//!$//////////////< 効果値
	public float	bonusValue = 0f;	//!$//////////////< 効果値

	// バフの追加可能セット
	public HashSet<int> addbuffset = null;				//!< 追加可能BuffNoリスト
	public HashSet<dmBuffData.Type> delbuffset = null;	//!< 削除可能Buffタイプリスト
	/// <summary>
	/// Parse takes this from createElementNo. Failing that, it reads option1 as a number or as a
	/// numeric string.
	/// </summary>
	public int	createElementNo = 0;					//!< 生成する要素No

	/// <summary>
	/// The three life counters combine in CalcLifeCounter the same way the value fields combine in
	/// CalcValue. Parse reads them as coefLife, fixedLife and bonusLife, for Create only.
	/// </summary>
	public float coefLifeCounter = 0;					//!< 投影基礎カウンタ
	public float fixedLifeCounter = 0;					//!< 投影基礎カウンタの統計
	public float bonusLifeCounter = 0;					//!< 投影基礎カウンタの追加量

	/// <summary>
	/// This is not parsed, written or compared. Clone copies the reference, so a clone shares the
	/// same object.
	/// </summary>
	public dmQuestChara.KnockbackCall	knockbackCall = null; //!< ノックバック処理中

	/// <summary>
	/// Parse fills this after its type switch from option, then overrides it with option1. Numbers
	/// are stored as their integer text.
	/// </summary>
	public string option1;								//!< その他データ、効果取得処理の振り分けに使用
	public string option2;								//!< その他データ、効果取得処理の振り分けに使用

	/// <summary>
	/// This is not parsed, written, compared or copied by Clone.
	/// </summary>
	public bool	 logged;			//!< ログ済みならtrue

	public dmAbilityData()
	{
	}


	public static bool IsOverrideTargetRange(Range range)
	{
		// Returns true for every range except Forward1, including Self, Map and None.
		return range != Range.Forward1;
	}


	//! 攻撃属性の日本語化
	public static string AttackAttrToJapanease(AttackAttr attr)
	{
		// All five knockback levels share one label. Max and unlisted values give an empty string.
		switch (attr)
	   {
			case AttackAttr.WallThrough:
			return "壁透過";
			case AttackAttr.WallBroken:
			return "壁破壊";
			case AttackAttr.Healing:
			return "回復";
			case AttackAttr.AttackCancel:
			return "攻撃キャンセル";
			case AttackAttr.Knockback1:
			case AttackAttr.Knockback2:
			case AttackAttr.Knockback3:
			case AttackAttr.Knockback4:
			case AttackAttr.Knockback5:
			return "吹っ飛ばし";
			case AttackAttr.AntiAir:
			return "特性：飛行のみ対象";
			case AttackAttr.AntiGround:
			return "特性：飛行には無効";
		}
		return string.Empty;
	}


	//! タグのシチュエーション
	public bool isContainTags(int elemno, dmElementData.DivisionType div, HashSet<string> personalities)
	{
		// タグ指示がなければ無条件
		if ((tags == null) && (divtags == null) && (elemtag == 0)) {
			// With no tag, division or element condition set, every character matches. Otherwise
			// the three conditions are alternatives and any one match is enough: a character whose
			// division is in divtags passes even when its personalities share nothing with tags.
			return true;
		}
		//! 区分があるか？
		if ((divtags != null)
			&& divtags.Contains(div)) {
			return true;
		}
		// 基礎指定があるか
		if ((elemtag != 0)
			&& (elemtag == elemno)) {
			return true;
		}
		// == null で指定無しとみなす
		return (tags != null)
			&& tags.Overlaps(personalities);
	}

	/** 射程範囲の指定がマップ、フロア、自分の時のみtrueを返す
	 */
	public bool isSpecialRange {
		get {
			// These are the ranges for which ListupRange returns null (Map, Floor) or just the
			// origin (Self).
			return (range == Range.Map)
				|| (range == Range.Floor)
				|| (range == Range.Self)
				;
		}
	}

	/** 対象者かどうかを調べる
	 */
	public bool isTargetSide(dmQuestChara target)
	{
		// Each check can only reject, and they run in this order: side pairing, breakability, an
		// obstacle needing WallBroken, the per-type no-attack and no-buff flags, then anti-air and
		// anti-ground.
		if (!GetIsTargetSide(side, target.abilitySide)) {
			return false;
		}

		//!< 破壊できるセットでなければ敵ではない
		if (!target.spec.canBroken) {
			return false;
		}
		//!< 障害物なら攻撃でないと対象外
		if (target.obstacleSpec != null) {
			if (!isEnableAttackAttr(AttackAttr.WallBroken)) {
				return false;
			}
		}

		//!< 攻撃対象かどうか
		if (type == Type.Attack) {
			dmAffectAttrData affect = target.affect;
			if (affect.isNoAttackTarget) {
				return false;
			}
		}


		//!< バフ追加対象かどうか
		if (type == Type.AddBuff) {
			if (target.affect.isNoBuffTarget) {
				return false;
			}
		}
		//!< 攻撃属性に引っかかる
		if (!isTargetAttr(target)) {
			return false;
		}


		return true;
	}

	//!< 攻撃属性に引っかかるか
	private bool isTargetAttr(dmQuestChara target)
	{
		//!< 対空攻撃は飛行のみ対象
		if (isEnableAttackAttr(AttackAttr.AntiAir) && !target.move.isFlight) {
			return false;
		}
		//!< 対地攻撃は飛行には無効
		if (isEnableAttackAttr(AttackAttr.AntiGround) && target.move.isFlight) {
			return false;
		}
		return true;
	}

	//! 効果対象かどうか
	static private bool GetIsTargetSide(Side myside, Side side)
	{
		// myside is this ability's side and side is the target's abilitySide. Friend, Allies,
		// Enemy and Obstacle all accept obstacles, but Both does not. Any and unlisted values fall
		// through to false.
		switch (myside) {
		case Side.All:
			return true;
		case Side.Friend:
		case Side.Allies:
			return (side == Side.Friend)
				|| (side == Side.Obstacle);
		case Side.Enemy:
			return (side == Side.Enemy)
				|| (side == Side.Obstacle);
		case Side.Both:
			return (side == Side.Enemy)
				|| (side == Side.Friend);
		case Side.Obstacle:
			return (side == Side.Obstacle);
		}
		return false;
	}


	static public int CalcKnockbackDistance(HashSet<AttackAttr> attrs)
	{
		// Keeps the largest distance in the set, so Knockback2 and Knockback4 together give 4. A
		// null set, or one with no knockback attribute, gives 0.
		int distance = 0;
		if (attrs == null) {
			return 0;
		}
		foreach (var attr in attrs) {
			int d = CalcKnockbackDistance(attr);
			if (d > distance) {
				distance = d;
			}
		}
		return distance;
	}
	static public int CalcKnockbackDistance(AttackAttr attr)
	{
		switch (attr) {
		case AttackAttr.Knockback1:
			return 1;
		case AttackAttr.Knockback2:
			return 2;
		case AttackAttr.Knockback3:
			return 3;
		case AttackAttr.Knockback4:
			return 4;
		case AttackAttr.Knockback5:
			return 5;
		}
		return 0;
	}
	private int GetKnockbackDistance()
	{
		// A non-negative value is cached. 0 is a valid cached result that means no knockback.
		if (knockbackDistance_ >= 0) {
			return knockbackDistance_;
		}
		knockbackDistance_ = CalcKnockbackDistance(attr);
		return knockbackDistance_;
	}

	public bool isKnockback {
		get {
			// Reads through the cache, so a set without knockback computes 0 only once.
			return GetKnockbackDistance() > 0;
		}
	}
	public int knockBackDistance {
		get {
			return GetKnockbackDistance();
		}
	}
	public bool isWallThrough {
		get {
			return isEnableAttackAttr(AttackAttr.WallThrough);
		}
	}
	public bool	isWallBroken {
		get {
			return isEnableAttackAttr(AttackAttr.WallBroken);
		}
	}
	public bool	isHealing {
		get {
			return isEnableAttackAttr(AttackAttr.Healing);
		}
	}
	public bool isAttackCancel {
		get {
			return isEnableAttackAttr(AttackAttr.AttackCancel);
		}
	}
	private bool isEnableAttackAttr(AttackAttr attr)
	{
		if (this.attr == null) {
			return false;
		}
		return this.attr.Contains  (attr);
	}

	public dmAbilityData SetAttackAttr(AttackAttr attr, bool enable = true)
	{
		// Max and values above it are ignored, and the cache is left as it was.
		if (attr >= AttackAttr.Max) {
			return this;
		}
		if (enable) {
			if (this.attr == null) {
				this.attr = new HashSet<AttackAttr>();
			}
			this.attr.Add   (attr);
		}
		else {
			if (this.attr != null) {
	  			this.attr.Remove(attr);
			}
		}
		// Any add or remove may change the largest knockback level, so the cache is dropped.
		knockbackDistance_ = -1;
		return this;
	}

	public dmAbilityData ResetAttackAttr()
	{
		if (attr != null) {
			attr.Clear();
		}
		knockbackDistance_ = -1;
		return this;
	}


	//! チップ座標のレンジリストを作る
	public List<dmChipPos> ListupRange(float angle)
	{
		// sin and cos stay 0 for Self, Round and Around, which are never rotated.
		int sin = 0;
		int cos = 0;
		List<dmChipPos> list = new List<dmChipPos>();
		switch (range) {
		case Range.Floor:
		case Range.Map:
			// Floor and Map cover the whole floor or map, so callers get null instead of a list
			// and must test for it.
			return null;

		case Range.Self:
			list.Add(new dmChipPos(0, 0));
			break;

		case Range.Forward1:
			{
				//! forward =========================
				PreRotate(angle, ref sin, ref cos);
				// Cells run from far to near. Example: max 3, min 1 facing down gives (0,3),
				// (0,2), (0,1). Facing left, the same cells turn into (-3,0), (-2,0), (-1,0).
				for (int i = rangeMaxDist; i >= rangeMinDist; --i) {
					var pos = new dmChipPos(0, i);
					Rotate(ref pos, sin, cos);
					list.Add(pos);
				}
			}
			break;

		case Range.Forward2:
			{
				//! 幅2
				PreRotate(angle, ref sin, ref cos);
				for (int i = rangeMaxDist; i >= rangeMinDist; --i) {
					if (i > 0) {
						// Two columns, x = -1 and 0. At distance 0 only the origin is added, so
						// min 0 adds no cell beside the user.
						for (int j = -1; j < 1; ++j) {
							var pos = new dmChipPos(j, i);
							Rotate(ref pos, sin, cos);
							list.Add(pos);

						}
					} else {
						list.Add(new dmChipPos(0, 0));
					}
				}
			}
			break;

		case Range.Forward3:
			{
				//! 幅3
				PreRotate(angle, ref sin, ref cos);
				for (int i = rangeMaxDist; i >= rangeMinDist; --i) {
					if (i > 0) {
						// Three columns, x = -1 to 1, with the same distance-0 rule.
						for (int j = -1; j <= 1; ++j) {
							var pos = new dmChipPos(j, i);
							Rotate(ref pos, sin, cos);
							list.Add(pos);
						}
					} else {
						list.Add(new dmChipPos(0, 0));
					}
				}
			}
			break;


		case Range.Forward4:
			{
				//! 幅4
				PreRotate(angle, ref sin, ref cos);
				for (int i = rangeMaxDist; i >= rangeMinDist; --i) {
					if (i > 0) {
						// Four columns, x = -2 to 1, with the same distance-0 rule.
						for (int j = -2; j <= 1; ++j) {
							var pos = new dmChipPos(j, i);
							Rotate(ref pos, sin, cos);
							list.Add(pos);
						}
					} else {
						list.Add(new dmChipPos(0, 0));
					}
				}
			}
			break;

		case Range.Forward5:
			{
				//! zone
				PreRotate(angle, ref sin, ref cos);
				//! 前List
				for (int z = 1; z <= rangeMaxDist; ++z) {
					for (int s = -rangeMaxDist; s <= rangeMaxDist; ++s) {
						//! min未満を除外
						if (z < rangeMinDist && s > -rangeMinDist && s < rangeMinDist) {
							continue;
						}
						var pos = new dmChipPos(s, z);
						Rotate(ref pos, sin, cos);
						list.Add(pos);
					}
				}
				//! 横List
				for (int j = rangeMinDist; j <= rangeMaxDist; ++j) {
					//! 右
					var right = new dmChipPos(j, 0);
					// The side row at z = 0 runs from min to max on both sides. With max 2, min 1
					// it adds (1,0), (-1,0), (2,0), (-2,0), for 14 cells in all.
					Rotate(ref right, sin, cos);
					list.Add(right);
					// j > 0 keeps the origin from being listed twice when min is 0; it comes only
					// from the right branch.
					if (j > 0) {
						//! 左
						var left = new dmChipPos(-j, 0);
						Rotate(ref left, sin, cos);
						list.Add(left);
					}
				}
			}
			break;

		case Range.Cone:
			{
				//! cone
				PreRotate(angle, ref sin, ref cos);
				for (int i = rangeMinDist; i <= rangeMaxDist; ++i) {
					// The cone narrows with distance because its half-width is max - i, so the
					// nearest row is widest. Example: max 3, min 1 gives rows of 5, 3 and 1 cells,
					// 9 in all, with a single cell at distance 3.
					int width = (rangeMaxDist - i);
					for (int j = -width; j <= width; ++j) {
						dmChipPos pos;
						pos.x = j;
						pos.y = 0;
						pos.z = i;
						Rotate(ref pos, sin, cos);
						list.Add(pos);

					}
				}
			}
			break;

			case Range.Wide1:
            {
				PreRotate(angle, ref sin, ref cos);
				//! wide
				for (int i = rangeMaxDist; i >= rangeMinDist; --i) {
					if (i > 0) {
						// The row at distance i spans x = -(i-1)..(i-1), which is 2i - 1 cells: 1,
						// 3 and 5 for i = 1, 2, 3.
						for (int j = -i + 1; j <= i - 1; ++j) {
							var pos = new dmChipPos(j, i);
							Rotate(ref pos, sin, cos);
							list.Add(pos);
						}
					} else {
						list.Add(new dmChipPos(0, 0));
					}
				}
            }
            break;

            case Range.Wide2:
            {
				PreRotate(angle, ref sin, ref cos);
				for (int i = rangeMaxDist; i >= rangeMinDist; --i) {
					if (i > 0) {
						// Spans x = -i..i-1, which is 2i cells, with one more on the left than on
						// the right before rotation.
						for (int j = -i; j < i; ++j) {
							var pos = new dmChipPos(j, i);
							Rotate(ref pos, sin, cos);
							list.Add(pos);
						}
					} else {
						list.Add(new dmChipPos(0, 0));
					}
				}
            }
            break;

            case Range.Wide3:
            {
				PreRotate(angle, ref sin, ref cos);
				for (int i = rangeMaxDist; i >= rangeMinDist; --i) {
					{
						// Spans x = -i..i, which is 2i + 1 cells. No distance-0 special case is
						// needed, because i = 0 yields only the origin.
						for (int j = -i; j <= i; ++j) {
							var pos = new dmChipPos(j, i);
							Rotate(ref pos, sin, cos);
							list.Add(pos);
						}
					}
				}
            }
            break;

            case Range.Wide4:
            {
				PreRotate(angle, ref sin, ref cos);
				for (int i = rangeMaxDist; i >= rangeMinDist; --i) {
					{
						// Spans x = -i-1..i, which is 2i + 2 cells. At distance 0 this gives the
						// origin and its left neighbour.
						for (int j = -i - 1; j <= i; ++j) {
							var pos = new dmChipPos(j, i);
							Rotate(ref pos, sin, cos);
							list.Add(pos);
						}
					}
				}
            }
            break;

            case Range.Wide5:
            {
				PreRotate(angle, ref sin, ref cos);
				for (int i = rangeMaxDist; i >= rangeMinDist; --i) {
					{
						// Spans x = -i-1..i+1, which is 2i + 3 cells, so distance 0 gives three
						// cells.
						for (int j = -i - 1; j <= i + 1; ++j) {
							var pos = new dmChipPos(j, i);
							Rotate(ref pos, sin, cos);
							list.Add(pos);
						}
					}
				}
            }
            break;

			case Range.Round:
			case Range.Around:
			{
				//! round
				for (int i = -rangeMaxDist; i <= rangeMaxDist; ++i) {
					for (int j = -rangeMaxDist; j <= rangeMaxDist; ++j) {
						//! min未満を除外
						if (-rangeMinDist < i && i < rangeMinDist
							&& -rangeMinDist < j && j < rangeMinDist) {
							continue;
						}
						var pos = new dmChipPos(i, j);
						list.Add(pos);
					}
				}
			}
			break;
		}

		return list;
	}


	//! チップポジションの並べ替えルール
	static public System.Comparison <dmChipPos> SortOrder(float angle)
	{
		// Orders cells outward from the origin rather than from a given cell.
		return SortOrder(dmChipPos.zero, angle);
	}
	//! 下のソート処理
	static int SortAtDown(int cx1, int cz1, int cx2, int cz2)
	{
		// Used when facing down (+z). Cells on the x = 0 column with z >= 0 come first, nearest
		// first. The rest order by squared distance, and cells behind (z < 0) are weighted by 1000
		// so they follow those in front. Example: (1,1) against (2,-1) gives 2*1 - 5*1000 = -4998,
		// so (1,1) comes first.
		if (cx1 == 0 && cx2 == 0) {
			if (cz1 >= 0 && cz2 >= 0) {
				return cz1 - cz2;
			} else if (cz1 >= 0) {
				return -1;
			} else if (cz2 >= 0) {
				return 1;
			}
		} else if (cx1 == 0 && cz1 >= 0) {
			return -1;
		} else if (cx2 == 0 && cz2 >= 0) {
			return 1;
		}
		int c1 = (cz1 < 0) ? 1000 : 1;
		int c2 = (cz2 < 0) ? 1000 : 1;
		int c3 = cx1 * cx1;
		int c4 = cz1 * cz1;
		int c5 = cx2 * cx2;
		int c6 = cz2 * cz2;
		return (c3 + c4) * c1 - (c5 + c6) * c2;
	}
	static int SortAtLeft(int cx1, int cz1, int cx2, int cz2)
	{
		// Mirror of SortAtDown for facing -x. The z = 0 row with x <= 0 leads, nearest first (cx2
		// - cx1 puts -1 before -3), and cells with x > 0 get the 1000 weight.
		if (cz1 == 0 && cz2 == 0) {
			if (cx1 <= 0 && cx2 <= 0) {
				return cx2 - cx1;
			} else if (cx1 <= 0) {
				return -1;
			} else if (cx2 <= 0) {
				return 1;
			}
		} else if (cz1 == 0 && cx1 <= 0) {
			return -1;
		} else if (cz2 == 0 && cx2 <= 0) {
			return 1;
		}
		int c1 = (cx1 > 0) ? 1000 : 1;
		int c2 = (cx2 > 0) ? 1000 : 1;
		int c3 = cx1 * cx1;
		int c4 = cz1 * cz1;
		int c5 = cx2 * cx2;
		int c6 = cz2 * cz2;
		return (c3 + c4) * c1 - (c5 + c6) * c2;
	}
	static int SortAtUp(int cx1, int cz1, int cx2, int cz2)
	{
		// For facing -z. The x = 0 column with z <= 0 leads, and cells with z > 0 are pushed back
		// by the 1000 weight.
		if (cx1 == 0 && cx2 == 0) {
			if (cz1 <= 0 && cz2 <= 0) {
				return cz2 - cz1;
			} else if (cz1 <= 0) {
				return -1;
			} else if (cz2 <= 0) {
				return 1;
			}
		} else if (cx1 == 0 && cz1 <= 0) {
			return -1;
		} else if (cx2 == 0 && cz2 <= 0) {
			return 1;
		}
		int c1 = (cz1 > 0) ? 1000 : 1;
		int c2 = (cz2 > 0) ? 1000 : 1;
		int c3 = cx1 * cx1;
		int c4 = cz1 * cz1;
		int c5 = cx2 * cx2;
		int c6 = cz2 * cz2;
		return (c3 + c4) * c1 - (c5 + c6) * c2;
	}
	static int SortAtRight(int cx1, int cz1, int cx2, int cz2)
	{
		// For facing +x. The z = 0 row with x >= 0 leads, and cells with x < 0 get the 1000
		// weight.
		if (cz1 == 0 && cz2 == 0) {
			if (cx1 >= 0 && cx2 >= 0) {
				return cx1 - cx2;
			} else if (cx1 >= 0) {
				return -1;
			} else if (cx2 >= 0) {
				return 1;
			}
		} else if (cz1 == 0 && cx1 >= 0) {
			return -1;
		} else if (cz2 == 0 && cx2 >= 0) {
			return 1;
		}
		int c1 = (cx1 < 0) ? 1000 : 1;
		int c2 = (cx2 < 0) ? 1000 : 1;
		int c3 = cx1 * cx1;
		int c4 = cz1 * cz1;
		int c5 = cx2 * cx2;
		int c6 = cz2 * cz2;
		var pc1 = (c3 + c4) * c1;
		var pc2 = (c5 + c6) * c2;
		return pc1 - pc2;
	}
	//! チップポジションの並べ替えルール 
	static public System.Comparison <dmChipPos> SortOrder(dmChipPos pos, float angle)
	{
		// アングル入力を0 <= angle < 360に正規化
		for (; angle < 0.0f; angle += 360.0f) {};
		// These loops bring the angle into 0..360. Exactly 360 is kept and falls into the down
		// band, like 0. The four 90-degree bands match PreRotate, so a list from ListupRange and
		// this comparer use the same facing.
		for (; angle > 360.0f; angle -= 360.0f) {};
		// Down covers angles up to 45 and above 315. Left covers up to 135, up covers up to 225,
		// and right takes the rest.
		if (angle <= 45.0f || angle > 315.0f) {
			// 下
			return new System.Comparison <dmChipPos>(
				delegate (dmChipPos c1, dmChipPos c2 )
			{
				// Equal cells return 0 before any arithmetic. Distinct cells at the same weighted
				// distance, such as (1,1) and (-1,1), also compare as 0.
				if (c1 == c2) {
					return 0;
				}
				// Offsets are taken from the captured pos, so the ordering is around that cell
				// rather than the origin.
				int cx1 = c1.x - pos.x;
				int cz1 = c1.z - pos.z;
				int cx2 = c2.x - pos.x;
				int	cz2 = c2.z - pos.z;
				return SortAtDown(cx1, cz1, cx2, cz2);
			});
		}
		if (angle <= 135.0f) {
			// 左
			return new System.Comparison <dmChipPos>(
				delegate (dmChipPos c1, dmChipPos c2 )
			{
				if (c1 == c2) {
					return 0;
				}
				int cx1 = c1.x - pos.x;
				int cz1 = c1.z - pos.z;
				int cx2 = c2.x - pos.x;
				int cz2 = c2.z - pos.z;
				return SortAtLeft(cx1, cz1, cx2, cz2);
			});
		}
		if (angle <= 225.0f) {
			// 上
			return new System.Comparison <dmChipPos>(
				delegate (dmChipPos c1, dmChipPos c2 )
			{
				if (c1 == c2) {
					return 0;
				}
				int cx1 = c1.x - pos.x;
				int cz1 = c1.z - pos.z;
				int cx2 = c2.x - pos.x;
				int cz2 = c2.z - pos.z;
				return SortAtUp(cx1, cz1, cx2, cz2);
			});
		}
		//! 右
		return new System.Comparison <dmChipPos>(
			delegate (dmChipPos c1, dmChipPos c2 )
		{
			if (c1 == c2) {
				return 0;
			}
			int cx1 = c1.x - pos.x;
			int cz1 = c1.z - pos.z;
			int cx2 = c2.x - pos.x;
			int cz2 = c2.z - pos.z;
			return SortAtRight(cx1, cz1, cx2, cz2);
		});
	}

	static public void PreRotate(float angle, ref int sin, ref int cos)
	{
		sin = 0;
		cos = 0;
		// アングル入力を0 <= angle < 360に正規化
		for (; angle < 0.0f; angle += 360.0f) {};
		for (; angle > 360.0f; angle -= 360.0f) {};
		// Each angle band maps to quarter-turn factors. Down (0,1) is the identity. Left (1,0)
		// maps (x,z) to (-z,x), up (0,-1) to (-x,-z), and right (-1,0) to (z,-x).
		if (angle <= 45.0f || angle > 315.0f) {
			// 下
			sin = 0;
			cos = 1;
		} else if (angle <= 135.0f) {
			// 左
			sin = 1;
			cos = 0;
		} else if (angle <= 225.0f) {
			// 上
			sin = 0;
			cos = -1;
		} else {
			// 右
			sin = -1;
			cos = 0;
		}
	}

	static public void Rotate(ref dmChipPos pos, int sin, int cos)
	{
		// A 2D rotation with integer factors. The 0 and ±1 values from PreRotate keep cells on the
		// grid, and y is left alone.
		int px = pos.x * cos - pos.z * sin;
		int pz = pos.x * sin + pos.z * cos;
		pos.x = px;
		pos.z = pz;
	}
    static public void Rotate(ref int x, ref int z, int sin, int cos)
    {
        int px = x * cos - z * sin;
        int pz = x * sin + z * cos;
        x = px;
        z = pz;
    }
    /// <summary>
    /// Rotates the relative offset and then adds it to add, giving an absolute cell.
    /// </summary>
    static public dmChipPos RotateAndAdd(int x, int z, dmChipPos add, int sin, int cos)
    {
        Rotate(ref x, ref z, sin, cos);
        return dmChipPos.Add(add, x, z);
    }


	public override bool Equals(System.Object obj)
	{
		//比較対象がnullもしくは型が異なる場合にはfalseを返す
		if (obj == null || this.GetType() != obj.GetType()) {
			return false;
		}

		dmAbilityData o = (dmAbilityData)obj;
		// Compares every parsed field. Sets count as equal by content regardless of order, and a
		// null set never equals a non-null one, even an empty one. elemtag, knockbackCall, logged
		// and the knockback cache take no part.
		if (!division.Equals(o.division)) { return false; }
		if (!type.Equals(o.type)) { return false; }
		if (!awakeTiming.Equals(o.awakeTiming)) { return false; }
		if (!fixedRatio.Equals(o.fixedRatio)) { return false; }
		if (!coefRatio.Equals(o.coefRatio)) { return false; }
		if (!bonusRatio.Equals(o.bonusRatio)) { return false; }
		if (!side.Equals(o.side)) { return false; }
		if (!range.Equals(o.range)) { return false; }
		if (!rangeMaxDist.Equals(o.rangeMaxDist)) { return false; }
		if (!rangeMinDist.Equals(o.rangeMinDist)) { return false; }
		if (!target.Equals(o.target)) { return false; }
		if (!wide.Equals(o.wide)) { return false; }
		if (!calc.Equals(o.calc)) { return false; }
		if (attr != null && o.attr != null) {
			if (!attr.SetEquals(o.attr)) { return false; }
		} else if (attr != null || o.attr != null) {
			return false;
		}
		if (tags != null && o.tags != null) {
			if (!tags.SetEquals(o.tags)) { return false; }
		} else if (tags != null || o.tags != null) {
			return false;
		}
		if (divtags != null && o.divtags != null) {
			if (!divtags.SetEquals(o.divtags)) { return false; }
		} else if (divtags != null || o.divtags != null) {
			return false;
		}
		if (!coefValue.Equals(o.coefValue)) { return false; }
		if (!fixedValue.Equals(o.fixedValue)) { return false; }
		if (!bonusValue.Equals(o.bonusValue)) { return false; }
		if (!fixedLifeCounter.Equals(o.fixedLifeCounter)) { return false; }
		if (!coefLifeCounter.Equals(o.coefLifeCounter)) { return false; }
		if (!bonusLifeCounter.Equals(o.bonusLifeCounter)) { return false; }
		// Strings compare by value, and null matches only null. Testing both directions makes the
		// check symmetric.
		if (option1 != null && !option1.Equals(o.option1) || o.option1 != null && !o.option1.Equals(option1)) {  return false; }
		if (option2 != null && !option2.Equals(o.option2) || o.option2 != null && !o.option2.Equals(option2)) {  return false; }
		if (addbuffset != null && (o.addbuffset == null || !addbuffset.SetEquals(o.addbuffset)) || addbuffset == null && o.addbuffset != null) { return false; }
		if (delbuffset != null && (o.delbuffset == null || !delbuffset.SetEquals(o.delbuffset)) || delbuffset == null && o.delbuffset != null) { return false; }
		if (!createElementNo.Equals(o.createElementNo)) { return false; }
		// trigger is compared through dmTriggerData's own Equals.
		if (!trigger.Equals(o.trigger)) { return false; }

		return true;
	}	// eof Equals

	public bool Equals(dmAbilityData other)
	{
		//比較対象がnullの場合にはfalseを返す
		if (other == null) {
			return false;
		}

		// Same field checks as the object overload but without the exact-type test.
		if (!division.Equals(other.division)) { return false; }
		if (!type.Equals(other.type)) { return false; }
		if (!awakeTiming.Equals(other.awakeTiming)) { return false; }
		if (!fixedRatio.Equals(other.fixedRatio)) { return false; }
		if (!coefRatio.Equals(other.coefRatio)) { return false; }
		if (!bonusRatio.Equals(other.bonusRatio)) { return false; }
		if (!side.Equals(other.side)) { return false; }
		if (!range.Equals(other.range)) { return false; }
		if (!rangeMaxDist.Equals(other.rangeMaxDist)) { return false; }
		if (!rangeMinDist.Equals(other.rangeMinDist)) { return false; }
		if (!target.Equals(other.target)) { return false; }
		if (!wide.Equals(other.wide)) { return false; }
		if (!calc.Equals(other.calc)) { return false; }
		if (attr != null && other.attr != null) {
			if (!attr.SetEquals(other.attr)) { return false; }
		} else if (attr != null || other.attr != null) {
			return false;
		}
		if (tags != null && other.tags != null) {
			if (!tags.SetEquals(other.tags)) { return false; }
		} else if (tags != null || other.tags != null) {
			return false;
		}
		if (divtags != null && other.divtags != null) {
			if (!divtags.SetEquals(other.divtags)) { return false; }
		} else if (divtags != null || other.divtags != null) {
			return false;
		}
		if (!coefValue.Equals(other.coefValue)) { return false; }
		if (!fixedValue.Equals(other.fixedValue)) { return false; }
		if (!bonusValue.Equals(other.bonusValue)) { return false; }
		if (!fixedLifeCounter.Equals(other.fixedLifeCounter)) { return false; }
		if (!coefLifeCounter.Equals(other.coefLifeCounter)) { return false; }
		if (!bonusLifeCounter.Equals(other.bonusLifeCounter)) { return false; }
		if (option1 != null && !option1.Equals(other.option1) || other.option1 != null && !other.option1.Equals(option1)) {  return false; }
		if (option2 != null && !option2.Equals(other.option2) || other.option2 != null && !other.option2.Equals(option2)) {  return false; }
		if (addbuffset != null && (other.addbuffset == null || !addbuffset.SetEquals(other.addbuffset)) || addbuffset == null && other.addbuffset != null) { return false; }
		if (delbuffset != null && (other.delbuffset == null || !delbuffset.SetEquals(other.delbuffset)) || delbuffset == null && other.delbuffset != null) { return false; }
		if (!createElementNo.Equals(other.createElementNo)) { return false; }
		if (!trigger.Equals(other.trigger)) { return false; }

		return true;
	}	// eof Equals

	public override int GetHashCode()
	{
		return base.GetHashCode();
	}

	/**
	* 文字列化する
	*/
	public override string ToString()
	{
		bool	first;
		StringBuilder	buff = new StringBuilder();

		// Builds a one-line debug summary inside brackets: type, division, ratio formula, awake
		// timing, optional tags and trigger, side-range, min-max distance, target-wide, then
		// type-specific detail.
		buff.Append("dmAblity[");
		buff.Append(type.ToString());
		buff.Append('/');
		buff.Append(division.ToString());
		buff.Append("/ratio:");
		buff.Append(fixedRatio);
		buff.Append(" + Lv * ");
		buff.Append(coefRatio);
		buff.Append('(');
		buff.Append(bonusRatio);
		buff.Append(')');
		buff.Append(',');
		buff.Append(awakeTiming);
		if ((tags != null) || (divtags != null)) {
			first = true;
			buff.Append("/tags:");
			if (tags != null) {
				foreach (var tag in tags) {
					if (first) {
						first = false;
					} else {
						buff.Append(',');
					}
					buff.Append(tag);
				}
			}
			if (divtags != null) {
				foreach (var tag in divtags) {
					if (first) {
						first = false;
					} else {
						buff.Append(',');
					}
					// Divisions are shown by their Japanese names, in the same comma list as the
					// plain tags.
					buff.Append(dmDivisionData.Division2Japanease(tag));
				}
			}
		}

		// trigger is printed only when it has conditions.
		if (trigger != null && trigger.conds.Count > 0) {
			buff.Append("/trigger:");
			buff.Append(trigger.ToString());
		}

		buff.Append("/");
		buff.Append(side.ToString());
		buff.Append('-');
		buff.Append(range.ToString());
		buff.Append("/");
		buff.Append(rangeMinDist);
		buff.Append('-');
		buff.Append(rangeMaxDist);
		buff.Append('/');
		buff.Append(target.ToString());
		buff.Append('-');
		buff.Append(wide.ToString());
		buff.Append('/');
		switch (type) {
		case Type.Attack:
			buff.Append(calc);
			buff.Append('/');
			buff.Append(fixedValue);
			buff.Append(" + Lv * ");
			buff.Append(coefValue);
			buff.Append('(');
			buff.Append(bonusValue);
			buff.Append(')');
			buff.Append('/');
			first = true;
			if (attr != null) {
				foreach (var a in attr) {
					if (first) {
						first = false;
					} else {
						buff.Append(',');
					}
					buff.Append(a.ToString());
				}
			}
			// An empty or null attr set prints none.
			if (first) {
				buff.Append("none");
			}
			break;

		case Type.AddBuff:
			if (addbuffset != null) {
				first = true;
				// Every entry, the first included, is preceded by a comma.
				foreach (var set in addbuffset) {
					if (first) {
						first = false;
					}
					buff.Append(',');
					buff.Append(set);
				}
			} else {
				buff.Append("add buff set is none....");
			}
			break;

		case Type.DelBuff:
			if (delbuffset != null) {
				first = true;
				foreach (var set in delbuffset) {
					if (first) {
						first = false;
					}
					buff.Append(',');
					buff.Append(set);
				}
			} else {
				buff.Append("del buff set is none....");
			}
			break;

		case Type.Create:
			// Create prints the element number, the level formula with its bonus, then the life
			// formula with its bonus.
			buff.Append(createElementNo);
			buff.Append("(Lv");
			buff.Append(fixedValue);
			if (coefValue != 0) {
				buff.Append(" + (level - 1) * ");
				buff.Append(coefValue);
			}
			buff.Append("bonus:");
			buff.Append(bonusValue);
			buff.Append(", life ");
			buff.Append(fixedLifeCounter);
			if (coefLifeCounter != 0) {
				buff.Append(" + (level - 1) * ");
				buff.Append(coefLifeCounter);
			}
			buff.Append("bonus:");
			buff.Append(bonusLifeCounter);
			buff.Append(')');
			break;

		case Type.Knockback:
			buff.Append(fixedValue);
			if (coefValue != 0) {
				buff.Append(" + (level - 1) * ");
				buff.Append(coefValue);
			}
			buff.Append("bonus:");
			buff.Append(bonusValue);
			break;

		case Type.Other:
			buff.Append((option1 == null) ? "option1:null" : option1);	// Parse済みを仮定
			buff.Append('/');
			buff.Append((option2 == null) ? "option2:null" : option2);

			break;
		}

		buff.Append(']');
		return buff.ToString();
	}

	// ------->

#pragma warning disable 219

	public bool Parse(JSONObject json)        
    {
		// Parses in place. Required keys are checked first, but later failures return early and
		// keep the fields already set. Inline buff definitions added to dmBuffDataSet stay added.
		// Each failure is reported through JsonTool.Log, and its result is returned.
		if (!json.IsObject) {
			return JsonTool.Log("NOT OBJECT", false);
		}
		if (!json.HasField("division")) {
			return JsonTool.Log("division", false);
		}
		if (!json.HasField("type")) {
			return JsonTool.Log("type", false);
		}
		if (!json.HasField("side")) {
			return JsonTool.Log("side", false);
		}
		if (!json.HasField("range")) {
			return JsonTool.Log("range", false);
		}
		if (!json.HasField("max")) {
			return JsonTool.Log("max", false);
		}
		if (!json.HasField("target")) {
			return JsonTool.Log("target", false);
		}
		if (!json.HasField("wide")) {
			return JsonTool.Log("wide", false);
		}

		// type is checked for presence above but parsed later, because the string Heal needs
		// special handling.
		if (!JsonTool.TryParse(json["division"], ref division)) { return JsonTool.Log("division", false); }
		if (!JsonTool.TryParse(json["side"], ref side)) { return JsonTool.Log("side", false); }
		if (!JsonTool.TryParse(json["range"], ref range)) { return JsonTool.Log("range", false); }
		if (!JsonTool.TryParse(json["target"], ref target)) { return JsonTool.Log("target", false); }
		if (!JsonTool.TryParse(json["wide"], ref wide)) { return JsonTool.Log("wide:"+json["wide"].ToString(), false); }

		if (json.HasField("awakeTiming")) {
			if (!JsonTool.TryParse(json["awakeTiming"], ref awakeTiming)) { return JsonTool.Log("awakeTimeing:"+json["awakeTiming"].ToString(), false); }
		} else {
			//!<常時発動
			awakeTiming = AwakeTiming.Always;
		}

		//!< 倍率計算
		if (json.HasField("fixedRatio")) {
			// fixedRatio wins over the ratio key; with neither present the multiplier is 1.
			if (!json["fixedRatio"].IsNumber) {
				return JsonTool.Log("fixedRatio", false);
			}
			fixedRatio = json["fixedRatio"].f;
		} else if (json.HasField("ratio")) {
			if (!json["ratio"].IsNumber) {
				return JsonTool.Log("ratio", false);
			}
			fixedRatio = json["ratio"].f;
		} else {
			fixedRatio = 1f;
		}
		if (json.HasField("coefRatio")) {
			if (!json["coefRatio"].IsNumber) {
				return JsonTool.Log("coefRatio", false);
			}
			coefRatio = json["coefRatio"].f;
		} else if (json.HasField("ratioCoef")) {
			if (!json["ratioCoef"].IsNumber) {
				return JsonTool.Log("ratioCoef", false);
			}
			coefRatio = json["ratioCoef"].f;
		} else {
			coefRatio = 0f;
		}
		if (json.HasField("bonusRatio")) {
			var f = json["bonusRatio"];
			if (!f.IsNumber) {
				return JsonTool.Log("bonusRatio", false);
			}
			bonusRatio = f.f;
		} else if (json.HasField("ratioBonus")) {
			var f = json["ratioBonus"];
			if (!f.IsNumber) {
				return JsonTool.Log("ratioBonus", false);
			}
			bonusRatio = f.f;
		} else {
			bonusRatio = 0f;
		}

		// max was checked for presence above and must also be a number; it is truncated to int.
		if (!json["max"].IsNumber) {
			return JsonTool.Log("max", false);
		}
		rangeMaxDist = (int)json["max"].i;
		// Tags are rebuilt on every Parse, so a missing key leaves no condition.
		tags = null;
		divtags = null;
		if (json.HasField("tags")) {
			var f = json["tags"];
			// Accepts a single string or an array of strings. Each is tried as a division name
			// first, so one key can set divtags, tags or both. A non-string array entry fails the
			// parse.
			if (f.IsString) {
				var d = dmElementData.DivisionType.Void;
				if (dmDivisionData.TryString2Division(f.str, ref d)) {
					divtags = new HashSet<dmElementData.DivisionType>();
					divtags.Add(d);
				} else {
					tags = new HashSet<string>();
					tags.Add(f.str);
				}
			} else if (f.IsArray && !f.IsNull) {
				foreach (var v in f.list) {
					if (!v.IsString) {
						return JsonTool.Log("tag", false);
					}
					var d = dmElementData.DivisionType.Void;
					if (dmDivisionData.TryString2Division(v.str, ref d)) {
						if (divtags == null) {
							divtags = new HashSet<dmElementData.DivisionType>();
						}
						divtags.Add   (d);
					} else {
						if (tags == null) {
							tags = new HashSet<string>();
						}
						tags.Add(v.str);
					}
				}
			}
		}
		if (json.HasField("elemtag")) {
			// elemtag must be readable as an int when present; when absent it becomes 0.
			if (!json.GetField(ref elemtag, "elemtag")) {
				return JsonTool.Log("elemtag", false);
			}
		} else {
			elemtag = 0;
		}
		// min is optional and defaults to 1.
		rangeMinDist = 1;
		if (json.HasField("min")) {
			var f = json["min"];
			if (!f.IsNumber) {
				return JsonTool.Log("min", false);
			}
			rangeMinDist = (int)f.i;
		}
		//!< トリガー
		if (json.HasField("trigger") && !json["trigger"].IsNull) {
			if (!trigger.Parse(json["trigger"])) {
				return JsonTool.Log("trigger", false);
			}
			// A trigger that parsed with no operator is treated like a missing one.
			if (trigger.op == dmTriggerData.Op.Null) {
				// 条件がないので、常時とする。
				trigger.Reset(true);
			}
		} else {
			// 指定されていなければ常時とする
			trigger.Reset(true);
		}

		//!< タイプ
		bool	is_heal = false;
		// Heal is not a Type member. It becomes an Attack, and the Healing attribute is added once
		// calc has been read.
		if ((json["type"].IsString) && (json["type"].str == "Heal")) {
			// Healだけは別扱い
			type = Type.Attack;
			is_heal = true;
		} else {
			if (!JsonTool.TryParse(json["type"], ref type)) {
				return JsonTool.Log("type", false);
			}
		}

		// attr is cleared rather than replaced, so ParseAttr fills the same set. It becomes null
		// again if nothing is added.
		if (attr != null) {
			attr.Clear();
		}
		//! 特性
		if (!ParseAttr(json)) {
			return false;
		}

		// 初期化
		calc = Calc.Multiple;
		coefValue = 0;
		fixedValue = 0;
		bonusValue = 0;
		addbuffset = null;
		delbuffset = null;
		createElementNo = 0;
		coefLifeCounter = 0;
		fixedLifeCounter = 0;
		bonusLifeCounter = 0;
		option1 = null;
		option2 = null;

		knockbackDistance_ = -1;

		switch (type) {
		// 攻撃向け
		case Type.Attack:
		case Type.Mana:
		case Type.SkillGauge:
			// calc is required for Attack, Mana and SkillGauge.
			if (!json.HasField("calc")) {
				return JsonTool.Log("calc not found:"+json.ToString(), false);
			}
			if (!JsonTool.TryParse(json["calc"], ref calc)) { return JsonTool.Log("calc =>" + json.ToString(), false); }
			if (is_heal) {
				if (attr == null) {
					attr = new HashSet<AttackAttr>();
				}
				attr.Add  (AttackAttr.Healing);
			}
			if (json.HasField("coefValue")) {
				var f = json["coefValue"];
				if (!f.IsNumber) { return JsonTool.Log("coefValue", false); }
				// JSONObject keeps both a float and an integer reading. The float is preferred,
				// and the integer is used when the float reads 0. If both are 0, coefValue keeps
				// the reset 0.
				if (f.f != 0) {
					coefValue = f.f;
				} else if (f.i != 0) {
					coefValue = f.i;
				}
			}
			if (json.HasField("fixedValue")) {
				var f = json["fixedValue"];
				if (!f.IsNumber) { return JsonTool.Log("fixedValue", false); }
				if (f.f != 0) {
					fixedValue = f.f;
				} else {
					fixedValue = f.i;
				}
			}
			if (json.HasField("bonusValue")) {
				var f = json["bonusValue"];
				if (!f.IsNumber) { return JsonTool.Log("bonusValue", false); }
				if (f.f != 0) {
					bonusValue = f.f;
				} else {
					bonusValue = f.i;
				}
			}
			break;
		case Type.AddBuff:
			//!< バフ追加
			if ((attr != null)
				&& !attr.Contains(AttackAttr.AntiGround)
				&& !attr.Contains(AttackAttr.AntiAir)
				&& !attr.Contains(AttackAttr.WallThrough)
				&& !attr.Contains(AttackAttr.Healing)
			) {
				// This only logs, and parsing continues. The check runs only when attr is
				// non-null, that is, when the JSON gave at least one attribute.
				dmDebug.LogError("AddBuff Ability AttackAttr MUST BE AntiGround or AntiAir or WallThrough or Healing");
			}
			addbuffset = new HashSet<int>();
			// Buffs come from the first key present, in the order addbuffset, addbuff, buff,
			// option. addbuffset entries may be buff numbers, buff ids looked up in dmBuffDataSet
			// (an unknown id fails), or inline definitions that are parsed, added to that set and
			// referenced by their no.
			if (json.HasField("addbuffset")) {
				var f = json["addbuffset"];
				if (!f.IsArray) { return JsonTool.Log("addbuffset:"+f.ToString(), false); }
				dmBuffDataSet dbdset = null;
				foreach (var v in f.list) {
					if (v.IsNumber) {
						addbuffset.Add((int)v.i);
					} else if (v.IsString) {
						var bd = dmBuffDataSet.Get().Find(v.str);
						if (bd == null) {
							return JsonTool.Log("addbuffset not found buffid:" + v.str, false);
						}
						addbuffset.Add(bd.no);
					} else {
						var bd = new dmBuffData();
						if (!bd.Parse(v)) {
							return JsonTool.Log("addbuffset broken format:" + f.ToString(), false);
						}
						dbdset = dmBuffDataSet.Get();
						dbdset.Add(bd);
						addbuffset.Add(bd.no);
					}
				}
			} else if (json.HasField("addbuff")) {
				// A single inline definition, added to dmBuffDataSet and referenced by its no.
				var bd = new dmBuffData();
				if (!bd.Parse(json["addbuff"])) {
					return JsonTool.Log("addbuffset broken format:" + json.ToString(), false);
				}
				var dbdset = dmBuffDataSet.Get();
				dbdset.Add(bd);
				addbuffset.Add(bd.no);
			} else if (json.HasField("buff")) {
				var bd = new dmBuffData();
				if (!bd.Parse(json["buff"])) {
					return JsonTool.Log("addbuffset broken format:" + json.ToString(), false);
				}
				var dbdset = dmBuffDataSet.Get();
				dbdset.Add(bd);
				addbuffset.Add(bd.no);
			} else if (json.HasField("option")) {
				var f = json["option"];
				// option accepts a number, an object, or an array of numbers and objects. Strings
				// and other entries fail here.
				if (f.IsNumber) {
					addbuffset.Add((int)f.i);
				} else if (f.IsObject) {
					dmBuffData bd = new dmBuffData();
					if (!bd.Parse(f)) {
						return JsonTool.Log("addbuffset broken format:"+json.ToString(), false);
					}
					var dbdset = dmBuffDataSet.Get();
					dbdset.Add(bd);
					addbuffset.Add(bd.no);
				} else if (f.IsArray) {
					dmBuffDataSet dbdset = null;
					foreach (var v in f.list) {
						if (v.IsNumber) {
							addbuffset.Add((int)v.i);
						} else if (v.IsObject) {
							var bd = new dmBuffData();
							if (!bd.Parse(v)) {
								return JsonTool.Log("addbuffset broken format:" + json.ToString(), false);
							}
							dbdset = dmBuffDataSet.Get();
							dbdset.Add(bd);
							addbuffset.Add(bd.no);
						} else {
							return JsonTool.Log("addbuffset", false);
						}
					}
				} else {
					return JsonTool.Log("addbuffset", false);
				}
			} else {
				// Without any of the four keys, an AddBuff ability fails to parse.
				return JsonTool.Log("addbuffset", false);
			}
			break;
		case Type.DelBuff:
			//!< バフ削除
			delbuffset = new HashSet<dmBuffData.Type>();
			// Buff types to delete come from delbuffset (an array), delbuff, buff, or option (a
			// string or an array). Each entry must parse to a dmBuffData.Type.
			if (json.HasField("delbuffset")) {
				var f = json["delbuffset"];
				if (!f.IsArray) { return JsonTool.Log("delbuffset:"+f.ToString(), false); }
				foreach (var v in f.list) {
					var bt = dmBuffData.Type.AddAtk;
					if (!JsonTool.TryParse(v, ref bt)) {
						return JsonTool.Log("delbuffset:"+v.ToString(), false);
					}
					delbuffset.Add(bt);
				}
			} else if (json.HasField("delbuff")) {
				var bt = dmBuffData.Type.AddAtk;
				if (!JsonTool.TryParse(json["delbuff"], ref bt)) {
					return JsonTool.Log("delbuffset:" + json.ToString(), false);
				}
				delbuffset.Add(bt);
			} else if (json.HasField("buff")) {
				var bt = dmBuffData.Type.AddAtk;
				if (!JsonTool.TryParse(json["buff"], ref bt)) {
					return JsonTool.Log("delbuffset:" + json.ToString(), false);
				}
				delbuffset.Add(bt);
			} else if (json.HasField("option")) {
				var f = json["option"];
				// An option that is neither string nor array adds nothing here. A number is still
				// kept in option1 after the switch, and the set stays empty.
				if (f.IsString) {
					var bt = dmBuffData.Type.AddAtk;
					if (!JsonTool.TryParse(f, ref bt)) {
						return JsonTool.Log("delbuffset:" + json.ToString(), false);
					}
					delbuffset.Add(bt);
				} else if (f.IsArray) {
					foreach (var v in f.list) {
						var bt = dmBuffData.Type.AddAtk;
						if (!JsonTool.TryParse(v, ref bt)) {
							return JsonTool.Log("delbuffset:"+v.ToString(), false);
						}
						delbuffset.Add(bt);
					}
				}
			} else {
				return JsonTool.Log("delbuffset", false);
			}
			break;
		case Type.Create:
			//!< 生成
			if (json.HasField("coefValue")) {
				var f = json["coefValue"];
				if (!f.IsNumber) { return JsonTool.Log("coefValue", false); }
				if (f.f != 0) {
					coefValue = f.f;
				} else if (f.i != 0) {
					coefValue = f.i;
				}
			}
			if (json.HasField("fixedValue")) {
				var f = json["fixedValue"];
				if (!f.IsNumber) { return JsonTool.Log("fixedValue", false); }
				if (f.f != 0) {
					fixedValue = f.f;
				} else {
					fixedValue = f.i;
				}
			}
			if (json.HasField("bonusValue")) {
				var f = json["bonusValue"];
				if (!f.IsNumber) { return JsonTool.Log("bonusValue", false); }
				if (f.f != 0) {
					bonusValue = f.f;
				} else {
					bonusValue = f.i;
				}
			}

			// The createElementNo key is read first; otherwise option1 is required. A non-numeric
			// option1 string fails the parse.
			if (!json.GetField(ref createElementNo, "createElementNo")) {
				if (!json.HasField("option1")) {
					return JsonTool.Log("createElementNo" + json.ToString(), false);
				}
				var f = json["option1"];
				if (f.IsNumber) {
					createElementNo = (int)f.i;
				} else if (f.IsString && !int.TryParse(f.str, out createElementNo)) {
					return JsonTool.Log("createElementNo parse broken" + json.ToString(), false);
				}
			}
			// createLevel sets fixedValue to that level and zeroes coefValue, so only bonusValue
			// can still vary with level.
			if (json.HasField("createLevel")) {
				var lv = 0;
				if (!json.GetField(ref lv, "createLevel")) {
					return JsonTool.Log("createLevel" + json.ToString(), false);
				}
				fixedValue = lv;
				coefValue = 0;
			}
			if (json.HasField("coefLife")) {
				var f = json["coefLife"];
				if (!f.IsNumber) { return JsonTool.Log("coefLife", false); }
				if (f.f != 0) {
					coefLifeCounter = f.f;
				} else if (f.i != 0) {
					coefLifeCounter = f.i;
				}
			}
			if (json.HasField("fixedLife")) {
				var f = json["fixedLife"];
				if (!f.IsNumber) { return JsonTool.Log("fixedLife", false); }
				if (f.f != 0) {
					fixedLifeCounter = f.f;
				} else {
					fixedLifeCounter = f.i;
				}
			}
			if (json.HasField("bonusLife")) {
				var f = json["bonusLife"];
				if (!f.IsNumber) { return JsonTool.Log("bonusLife", false); }
				if (f.f != 0) {
					bonusLifeCounter = f.f;
				} else {
					bonusLifeCounter = f.i;
				}
			}
			break;
		case Type.Knockback:
			//!< ノックバック
			if (json.HasField("calc")
				&& json["calc"].IsString
				&& !string.IsNullOrEmpty(json["calc"].str)
			) {
				// calc falls back to Fix when it is absent, not a string, or empty.
				if (!JsonTool.TryParse(json["calc"], ref calc)) { return JsonTool.Log("calc", false); }
			} else {
				calc = Calc.Fix;
			}
			if (json.HasField("coefValue")) {
				var f = json["coefValue"];
				if (!f.IsNumber) { return JsonTool.Log("coefValue", false); }
				if (f.f != 0) {
					coefValue = f.f;
				} else if (f.i != 0) {
					coefValue = f.i;
				}
			}
			if (json.HasField("fixedValue")) {
				var f = json["fixedValue"];
				if (!f.IsNumber) { return JsonTool.Log("fixedValue", false); }
				if (f.f != 0) {
					fixedValue = f.f;
				} else {
					fixedValue = f.i;
				}
			}
			if (json.HasField("bonusValue")) {
				var f = json["bonusValue"];
				if (!f.IsNumber) { return JsonTool.Log("bonusValue", false); }
				if (f.f != 0) {
					bonusValue = f.f;
				} else {
					bonusValue = f.i;
				}
			}

			// distance overrides fixedValue with coefValue 0 and keeps calc. option is used only
			// when distance is absent, and it also forces Fix. Example: option "2" gives
			// fixedValue 2, so CalcValue with no modifiers returns 2, plus bonusValue at max
			// level.
			if (json.HasField("distance")) {
				var dist = 0;
				if (!json.GetField(ref dist, "distance")) {
					return JsonTool.Log("distance", false);
				}
				fixedValue = dist;
				coefValue = 0;
			} else if (json.HasField("option")) {
				var dist = 0;
				var f = json["option"];
				if (f.IsString) {
					if (!int.TryParse(f.str, out dist)) {
						return JsonTool.Log("distance from option", false);
					}
				} else if (f.IsNumber) {
					dist = (int)f.i;
				}
				fixedValue = dist;
				calc = Calc.Fix;
			}


			break;

		case Type.GuideStone:
			//! 再生開始枠
			if (json.HasField("coefValue")) {
				var f = json["coefValue"];
				if (!f.IsNumber) { return JsonTool.Log("coefValue", false); }
				if (f.f != 0) {
					coefValue = f.f;
				} else if (f.i != 0) {
					coefValue = f.i;
				}
			}
			if (json.HasField("fixedValue")) {
				var f = json["fixedValue"];
				if (!f.IsNumber) { return JsonTool.Log("fixedValue", false); }
				if (f.f != 0) {
					fixedValue = f.f;
				} else {
					fixedValue = f.i;
				}
			}
			if (json.HasField("bonusValue")) {
				var f = json["bonusValue"];
				if (!f.IsNumber) { return JsonTool.Log("bonusValue", false); }
				if (f.f != 0) {
					bonusValue = f.f;
				} else {
					bonusValue = f.i;
				}
			}
			break;
		// Other reads nothing here; its data lives in option1 and option2.
		case Type.Other:
			//!< その他
			break;
		}

		// Runs after the switch. option is stored in option1, and an explicit option1 overrides
		// it. Only strings and numbers are accepted, besides the forms the cases above read: an
		// object or array for AddBuff and an array for DelBuff.
		if (json.HasField("option")) {
			var f = json["option"];
			if (f.IsString) {
				option1 = f.str;
			} else if (f.IsNumber) {
				option1 = f.i.ToString();
			} else if (!(f.IsArray && (type == Type.AddBuff || type == Type.DelBuff))
				&& !(f.IsObject && type == Type.AddBuff)) {
				return JsonTool.Log("option", false);
			}
		}
		if (json.HasField("option1")) {
			//!< その他
			var f = json["option1"];
			if (f.IsString) {
				option1 = f.str;
			} else if (f.IsNumber) {
				option1 = f.i.ToString();
			} else {
				return JsonTool.Log("option1", false);
			}
		}
		// option2 has no alias and must be a string or a number.
		if (json.HasField("option2")) {
			var f = json["option2"];
			if (f.IsString) {
				option2 = f.str;
			} else if (f.IsNumber) {
				option2 = f.i.ToString();
			} else {
				return JsonTool.Log("option2", false);
			}
		}

		return true;
	}
#pragma warning restore

	private bool ParseAttr(JSONObject json)
	{
		// attr may be one string or an array naming AttackAttr values. Anything else, or an
		// unknown name, fails. Duplicates collapse in the set.
		if (json.HasField("attr") && !json["attr"].IsNull) {
			var f = json["attr"];
			var attr = AttackAttr.Max;
			if (f.IsString) {
				if (!JsonTool.TryParse(f, ref attr)) {
					return JsonTool.Log("attr", false);
				}
				if (this.attr == null) {
					this.attr = new HashSet<AttackAttr>();
				}
				this.attr.Add   (attr);
			} else if (f.IsArray) {
				foreach (var x in f.list) {
					if (!JsonTool.TryParse(x, ref attr)) {
						return JsonTool.Log("attr", false);
					}
					if (this.attr == null) {
						this.attr = new HashSet<AttackAttr>();
					}
					this.attr.Add   (attr);
				}
			} else {
				return JsonTool.Log("attr", false);
			}
		}
		// An empty set is stored as null, which every null check in this class expects.
		if (this.attr != null && this.attr.Count == 0) {
			this.attr = null;
		}
		return true;
	}

	public void Write(JsonTool.Writer writer)        
    {
		// Writes the keys Parse reads, with min always included, followed by the type-specific
		// keys.
		writer.BeginObject();
		writer.Write("division", division.ToString());
		writer.Write("type", type.ToString());
		writer.Write("awakeTiming", awakeTiming.ToString());
		writer.Write("fixedRatio", fixedRatio);
		writer.Write("coefRatio", coefRatio);
		writer.Write("bonusRatio", bonusRatio);
		writer.Write("side", side.ToString());
		writer.Write("range", range.ToString());
		writer.Write("max", rangeMaxDist);
		writer.Write("min", rangeMinDist);
		writer.Write("target", target.ToString());
		writer.Write("wide", wide.ToString());
		// Plain tags and divisions share one tags array, with divisions written by their Japanese
		// names. This matches the single key that Parse splits with TryString2Division.
		if ((tags != null) || (divtags != null)) {
			writer.Write((object)"tags");
			writer.BeginArray();
			if (tags != null) {
				foreach (var tag in tags) {
					writer.Write((object)tag);
				}
			}
			if (divtags != null) {
				foreach (var tag in divtags) {
					writer.Write((object)dmDivisionData.Division2Japanease(tag));
				}
			}
			writer.EndArray();
		}
		if (elemtag != 0) {
			writer.Write("elemtag", elemtag);
		}
		writer.Write("trigger", trigger);
		switch (type) {
		case Type.Attack:
		case Type.Mana:
		case Type.SkillGauge:
			writer.Write("calc", calc.ToString());
			if (attr != null) {
				writer.Write("attr", attr);
			}
			writer.Write("coefValue", coefValue);	//!< 効果値/レベルアップ補正
			writer.Write("fixedValue", fixedValue);
			writer.Write("bonusValue", bonusValue);
			break;
		case Type.AddBuff:
			if (attr != null) {
				writer.Write("attr", attr);
			}
			if (addbuffset != null) {
				writer.Write("addbuffset", addbuffset);
			}
			break;
		case Type.DelBuff:
			if (attr != null) {
				writer.Write("attr", attr);
			}
			if (delbuffset != null) {
				writer.Write("delbuffset", delbuffset);
			}
			break;
		case Type.Create:
			// Life counters are written under coefLife, fixedLife and bonusLife, the names Parse
			// reads.
			writer.Write("createElementNo", createElementNo);
			writer.Write("coefValue", coefValue);
			writer.Write("fixedValue", fixedValue);
			writer.Write("bonusValue", bonusValue);
			writer.Write("coefLife", coefLifeCounter);
			writer.Write("fixedLife", fixedLifeCounter);
			writer.Write("bonusLife", bonusLifeCounter);
			break;
		case Type.Knockback:
			writer.Write("calc", calc);
			if (attr != null) {
				writer.Write("attr", attr);
			}
			writer.Write("coefValue", coefValue);
			writer.Write("fixedValue", fixedValue);
			writer.Write("bonusValue", bonusValue);
			break;

		case Type.GuideStone:
			//!< 再生開始枠
			writer.Write("coefValue", coefValue);
			writer.Write("fixedValue", fixedValue);
			writer.Write("bonusValue", bonusValue);
			break;

		case Type.Other:
			//!< その他
			break;
		}
		// option is never written. Whatever Parse stored from it is written back as option1.
		if (option1 != null) {
			writer.Write("option1", option1);
		}
		if (option2 != null) {
			writer.Write("option2", option2);
		}
		writer.EndObject();
    }


	/** 複製
	 */
	public object Clone()
	{
		// Sets and trigger are copied into new instances, so editing the clone's collections
		// leaves this object untouched. knockbackCall is shared, and logged is not copied.
		var c = new dmAbilityData();
		c.division = this.division;
		c.type = this.type;
		c.awakeTiming = this.awakeTiming;
		c.fixedRatio = this.fixedRatio;
		c.coefRatio = this.coefRatio;
		c.bonusRatio = this.bonusRatio;
		c.elemtag = elemtag;
		if (tags != null) {
			c.tags = new HashSet<string>(tags);
		}
		if (divtags != null) {
			c.divtags = new HashSet<dmElementData.DivisionType>(divtags);
		}
		c.trigger = (dmTriggerData)this.trigger.Clone();
		c.side = this.side;
		c.range = this.range;
		c.rangeMaxDist = this.rangeMaxDist;
		c.rangeMinDist = this.rangeMinDist;
		c.target = this.target;
		c.wide = this.wide;
		c.calc = this.calc;
		if (attr != null) {
			// When this attr is null, the clone keeps its own empty set rather than null.
			c.attr = new HashSet<AttackAttr>(this.attr);
		} else if (c.attr != null) {
			c.attr.Clear();
		}
		// The cache can be copied because attr is copied with the same content.
		c.knockbackDistance_ = knockbackDistance_;
		c.fixedValue = this.fixedValue;
		c.coefValue = this.coefValue;
		c.bonusValue = this.bonusValue;
		if (addbuffset != null) {
			c.addbuffset = new HashSet<int>(this.addbuffset);
		}
		if (delbuffset != null) {
			c.delbuffset = new HashSet<dmBuffData.Type>(this.delbuffset);
		}
		c.createElementNo = this.createElementNo;
		c.coefLifeCounter = this.coefLifeCounter;
		c.fixedLifeCounter = this.fixedLifeCounter;
		c.bonusLifeCounter = this.bonusLifeCounter;
		c.knockbackCall = this.knockbackCall;
		if (option1 != null) {
			c.option1 = (string)option1.Clone();
		}
		if (option2 != null) {
			c.option2 = (string)option2.Clone();
		}

		return c;
	}	// eof Clone


	/**
	 * 個別区分の解決
	 */
	public void ResolveDivision(dmElementData.DivisionType div)
	{
		// Only Inherit is replaced; a concrete division is kept.
		if (division == dmElementData.DivisionType.Inherit) {
			division = div;
		}
	}

	private void MakeTags(HashSet<string>	taglist)
	{
		// A null list leaves both sets unchanged. Otherwise both are rebuilt, and each becomes
		// null when empty.
		if (taglist == null) {
			return;
		}
		tags = new HashSet<string>();
		divtags = new HashSet<dmElementData.DivisionType>();
		foreach (var tag in taglist) {
			var d = dmElementData.DivisionType.Void;
			if (dmDivisionData.TryString2Division(tag, ref d)) {
				divtags.Add   (d);
			} else {
				tags.Add   (tag);
			}
		}
		if (tags.Count == 0) {
			tags = null;
		}
		if (divtags.Count == 0) {
			divtags = null;
		}
	}

	//! 値を求める
	public float CalcValue(int level, int maxlevel, int atk = 0, float fixedvalue = 0f, float ratiovalue = 0f)
	{
		// Base = fixedValue + coefValue * (level - 1), plus bonusValue at or above maxlevel.
		// Example: fixed 10, coef 2, bonus 5, level 3 of 3 gives a base of 19. With atk 100,
		// ratiovalue 0.5 and fixedvalue 3: Multiple gives 100 * 19.5 + 3 = 1953, Add gives (19 +
		// 100) * 1.5 + 3 = 181.5, Fix gives 19 * 1.5 + 3 = 31.5, and Mul leaves 19.
		float value = this.fixedValue + (this.coefValue * (level - 1));
		if (level >= maxlevel) {
			value += this.bonusValue;
		}
		switch (calc) {
		case Calc.Multiple:
			value = atk * (value + ratiovalue);
			value += fixedvalue;
			break;
		case Calc.Add:
			value += atk;
			value *= (1.0f + ratiovalue);
			value += fixedvalue;
			break;
		case Calc.Fix:
			value *= (1.0f + ratiovalue);
			value += fixedvalue;
			break;
		}
		return value;
	}
	//! ratioを求める
	public float CalcRatio(int level, int maxlevel, float fixedvalue = 0f, float ratiovalue = 0f)
	{
		// Example: fixedRatio 1, coefRatio 0.1, level 5 of 10 gives (1 + 0.4) * (1 + ratiovalue) +
		// fixedvalue, which is 1.4 with no modifiers. bonusRatio is added only at or above
		// maxlevel.
		var bonus = (level < maxlevel) ? 0 : this.bonusRatio;
		return (this.fixedRatio + this.coefRatio * (level - 1) + bonus) * (1.0f + ratiovalue) + fixedvalue;
	}
	//! LifeCounterを求める
	public float CalcLifeCounter(int level, int maxlevel)
	{
		// Same level rule with no modifiers: fixed + coef * (level - 1), plus bonus at or above
		// maxlevel.
		var bonus = (level < maxlevel) ? 0 : this.bonusLifeCounter;
		return this.fixedLifeCounter + this.coefLifeCounter * (level - 1) + bonus;
	}

	//! 説明文の $n v$ などを効果値で置き換える
	public static string FormatString(string format, List<dmAbilityData> abilities, int level, int maxlevel = 10)
	{
		// index numbers the placeholders across all abilities in list order. Each buff number in
		// an addbuffset uses one index even when the buff is not found, so later numbering does
		// not shift. Other abilities use one index each.
		int index = 1;
		foreach (var ability in abilities) {
			if ((ability.addbuffset != null) && (ability.addbuffset.Count > 0)) {
				dmBuffData buff = null;
				foreach (var no in ability.addbuffset) {
					if ((buff = dmBuffDataSet.Get().Find(no)) != null) {
						float period = buff.period(level, maxlevel);
						float value = buff.value(level, maxlevel);
						// A non-zero limitValue caps the value shown.
						if (buff.limitValue != 0 && buff.limitValue < value) {
							value = buff.limitValue;
						}
						format = InnerFormatString(format, index, value, period,
							ability.CalcRatio(level, maxlevel, 0, 0),
							buff.coefValue != 0, buff.coefPeriod != 0, ability.coefRatio != 0);
					}
					++index;
				}
			} else if (ability.type == Type.Create) {
				// Create shows its life counter as the time value, and this sum leaves out
				// bonusLifeCounter.
				float life = ability.fixedLifeCounter + (level - 1) * ability.coefLifeCounter;
				// Passing atk 1 for Multiple and 0 otherwise, with no modifiers, makes CalcValue
				// return the bare level-scaled value v under every calc: 1 * (v + 0) + 0 and (v +
				// 0) * 1 + 0 both equal v.
				float value = ability.CalcValue(level, maxlevel, (ability.calc == Calc.Multiple) ? 1 : 0, 0, 0);
				format = InnerFormatString(format, index, value, life,
					ability.CalcRatio(level, maxlevel, 0, 0),
					ability.coefValue != 0, ability.coefLifeCounter != 0, ability.coefRatio != 0);
				++index;
			} else {
				// These abilities have no time value, so their t placeholders stay as written.
				float value = ability.CalcValue(level, maxlevel, (ability.calc == Calc.Multiple) ? 1 : 0, 0, 0);
				format = InnerFormatString(format, index, value, 0,
					ability.CalcRatio(level, maxlevel, 0, 0),
					ability.coefValue != 0, false, ability.coefRatio != 0);
				++index;
			}
		}
		return format;
	}

	//! 1つ分の置き換え
	private static string InnerFormatString(string format, int index, float value, float tvalue, float awake, bool is_levelup_value, bool is_levelup_tvalue, bool is_levelup_awake)
	{
		// n is the floored value. r is the value as a floored percentage: 0.15 gives 15, with the
		// 0.001 covering floats that land just under. a is the ratio as a percentage with one
		// decimal: 1.25 gives floor(1250.1) / 10 = 125.0.
		int nvalue = Mathf.FloorToInt(value);
		int rvalue = Mathf.FloorToInt((value + 0.001f) * 100f);
		awake = Mathf.FloorToInt((awake + 0.0001f) * 1000f) / 10f;
		string vbegin = string.Empty;
		string vend = string.Empty;
		string tbegin = string.Empty;
		string tend = string.Empty;
		string abegin = string.Empty;
		string aend = string.Empty;
		// レベルアップで変化する値は色を付ける
		if (is_levelup_value) {
			vbegin = "<color=#7FFF7F>";
			vend = "</color>";
		}
		if (is_levelup_tvalue) {
			tbegin = "<color=#7FFF7F>";
			tend = "</color>";
		}
		if (is_levelup_awake) {
			abegin = "<color=#7FFF7F>";
			aend = "</color>";
		}
		string no = index.ToString();
		// Numbered placeholders with v, n, r and a are filled first. Index 1 also fills the
		// unnumbered forms, so text for a single ability can omit the number.
		format = format.Replace("$" + no + "v$", vbegin + value.ToString("N1") + vend);
		format = format.Replace("$" + no + "n$", vbegin + nvalue.ToString() + vend);
		format = format.Replace("$" + no + "r$", vbegin + rvalue.ToString() + vend);
		format = format.Replace("$" + no + "a$", abegin + awake.ToString("N1") + aend);
		if (index == 1) {
			format = format.Replace("$v$", vbegin + value.ToString("N1") + vend);
			format = format.Replace("$n$", vbegin + nvalue.ToString() + vend);
			format = format.Replace("$r$", vbegin + rvalue.ToString() + vend);
			format = format.Replace("$a$", abegin + awake.ToString("N1") + aend);
		}
		// Time is formatted only for positive values, so a zero period leaves the t placeholders
		// in the text.
		if (tvalue > 0) {
			string time = TimeFormatter.RemainTimeSecond(TimeSpan.FromSeconds(tvalue));
			format = format.Replace("$" + no + "t$", tbegin + time + tend);
			if (index == 1) {
				format = format.Replace("$t$", tbegin + time + tend);
			}
		}
		return format;
	}

	/// <summary>
	/// Copies references to the ability's tag sets, not the sets themselves, so later changes to
	/// those sets show here. Its isContainTags applies the same any-one-match rule as the
	/// ability's.
	/// </summary>
	public class ContainTagsData
	{
		public HashSet<string> tags;
		public HashSet<dmElementData.DivisionType> divtags;
		public int elemtag;

		public ContainTagsData()
		{
		}

		public ContainTagsData(dmAbilityData ability)
		{
			this.tags = ability.tags;
			this.divtags = ability.divtags;
			this.elemtag = ability.elemtag;
		}

		//! タグのシチュエーション
		public bool isContainTags(int elemno, dmElementData.DivisionType div, HashSet<string> personalities)
		{
			// タグ指示がなければ無条件
			if ((tags == null) && (divtags == null) && (elemtag == 0)) {
				return true;
			}
			//! 区分があるか？
			if ((divtags != null)
				&& divtags.Contains(div)) {
				return true;
			}
			// 基礎指定があるか
			if ((elemtag != 0)
				&& (elemtag == elemno)) {
				return true;
			}
			// == null で指定無しとみなす
			return (tags != null)
				&& tags.Overlaps(personalities);
		}
	}
}
