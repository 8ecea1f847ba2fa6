/*
 * Holds one buff or debuff definition read from JSON and answers the questions that gameplay and
 * UI code ask about it. Parse fills every protected field, Write emits a matching object, and the
 * read-only properties expose those fields. value and period turn a skill level into a strength
 * and a duration. LoadResource must run as a coroutine before the sound clip is available through
 * se, and ClearObject releases the effect, the clip and the sound resource again.
 * DefaultExplainMessage and summary build Japanese display text from the type, the calculation
 * mode, the period and the tags.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;


[System.Serializable]
public class dmBuffData : JsonTool.IJsonConvetable
{
  /// <summary>
  /// Order matters: IsBuffType, IsDebuffType and buff split this enum by position around BuffMax,
  /// so a new buff goes before BuffSpecial/BuffMultiple/BuffMax and a new debuff before
  /// DebuffSpecial/DebuffMultiple/DebuffMax.
  /// </summary>
  public enum Type
  {
    AddHp,
    AddMaxHp,
    AddAtk,
    AddDef,
    AddActSpeed,            // + 行動速度アップ
    AddAtkSpeed,            // + 攻撃速度アップ
    AddMoveSpeed,           // + 移動速度アップ
    AddAtkAttr,             // + 属性付与
    AddMoveAttr,            // + 移動特性付与
    AddHeal,                // + 回復量アップ
    AddBuffRatio,           // + バフ発動率アップ
    DelDebuffRatio,         // - デバフ発動率ダウン
    InvalidDamage,          // + (damage)無効（無敵とは違います）
    InvalidDebuff,          // + (debuff)無効
    Resurrect,              // + 死亡時に復活
    TargetLock,             // + 攻撃対象に選ばれやすくなる
    Drain,                  // + スキンドレイン
    AddPopFrequency,        // + 召喚頻度アップ

    BuffSpecial,            //   バフ効果（特別な何か）
    BuffMultiple,           //   バフのmultipleToOneで後から作るやつ
    BuffMax,

    DelHp,                  // - HPダウン
    DelMaxHp,               // - 最大HPダウン
    DelAtk,                 // - 攻撃力ダウン
    DelDef,                 // - 防御力ダウン
    DelActSpeed,            // - 行動速度ダウン
    DelAtkSpeed,            // - 攻撃速度ダウン
    DelMoveSpeed,           // - 移動速度ダウン
    DelAtkAttr,             // - 属性無効
    DelMoveAttr,            // - 移動特性無効
    DelHeal,                // - 回復量ダウン
    DelBuffRatio,           // - バフ発動率ダウン
    AddDebuffRatio,         // + デバフ発動率アップ
    DelPopFrequency,        // - 召喚頻度ダウン
    Poison,                 // - 毒（一般）
    Slow,                   // - スロウ
    Paralyze,               // - 麻痺
    AntiAction,             // - 行動不能（アンチアクション）
    AntiAttack,             // - 攻撃不能（アンチアタック）
    AntiMove,               // - 移動不能（アンチムーブ）
    Flame,                  // - （火属性ダメージ）
    Confuse,                // - 混乱（アンコントローラブル）出撃できず、移動も乱数でする。攻撃は攻撃対象がいたら確率でするかも。（アンチモンスター）
    Freeze,                 // - （水属性ダメージ）
    Seal,                   // - 封印（インヘビット）混乱後継
    Death,                  // - 即死（ヴァニッシュ）
    InvalidBuff,            // - バフを受けられない

    DebuffSpecial,          //   デバフ効果（特別）
    DebuffMultiple,         //   デバフのmultipleToOneで後から作るやつ
    DebuffMax,              
  }
  /// <summary>
  /// Selects how the value is read. DefaultExplainMessage adds a strength word only for Multiple,
  /// and Parse uses Multiple when "calc" is absent.
  /// </summary>
  public enum Calc
  {
    Multiple,
    Fixed,
  }

  /// <summary>
  /// Tells what fixedPeriod and friends count. PeriodUnit2String gives each unit its display
  /// suffix. Count has no case there and falls to the "[UNKNOWN]" default.
  /// </summary>
  public enum PeriodUnit
  {
    Count,
    Time,
    Attack,                 //   x attack (times) 攻撃回数
    Defence,                //   x defence (times) 攻撃回数
    Skill,                  //   x Skill (times)
    HpUpper,                //   xx percent (upper)
    HpLower,                //   xx percent (lower)
    Eternal,                //   cure only if Eject called's time
    OneShot,                //   Occur only at once
  }

  /// <summary>
  /// Returns false for the listed status ailments and TargetLock, and true for every other type,
  /// including all numeric stat buffs and debuffs. The instance property isHudDisplay forwards here
  /// and can be overridden.
  /// </summary>
  static public bool IsHudDisplay(Type type)
  {
    switch (type) {
    case Type.Poison:
    case Type.Slow:
    case Type.Paralyze:
    case Type.AntiAction:
    case Type.AntiAttack:
    case Type.AntiMove:
    case Type.Flame:
    case Type.Confuse:
    case Type.Freeze:
    case Type.Seal:
    case Type.TargetLock:
      return false;
    }
    return true;
  }

  /// <summary>
  /// Example: Drain lies between AddHp and BuffMax, so it is a buff. BuffMax itself fails the
  /// strict &lt; test and counts as a debuff in IsDebuffType.
  /// </summary>
  static public bool IsBuffType(Type type)
  {
    return type >= Type.AddHp && type < Type.BuffMax;
  }
  /// <summary>
  /// The range includes BuffMax and excludes DebuffMax, so a value past DebuffMax is neither a buff
  /// nor a debuff here. The debuff property would still report it as a debuff.
  /// </summary>
  static public bool IsDebuffType(Type type)
  {
    return type >= Type.BuffMax && type < Type.DebuffMax;
  }

  /// <summary>
  /// True for the six types that change buff or debuff activation rates, or that block buffs or
  /// debuffs outright. It covers the four rate types in isAwakeDelBuffAbility plus InvalidDebuff
  /// and InvalidBuff.
  /// </summary>
  public bool isAwakeAddBuffAbility
  {
    get {
      switch (type) {
      case Type.AddBuffRatio:
      case Type.DelDebuffRatio:
      case Type.InvalidDebuff:
      case Type.DelBuffRatio:
      case Type.AddDebuffRatio:
      case Type.InvalidBuff:
        return true;
      }
      return false;
    }
  }

  /// <summary>
  /// Same as isAwakeAddBuffAbility minus InvalidDebuff and InvalidBuff, so only the four
  /// rate-changing types give true.
  /// </summary>
  public bool isAwakeDelBuffAbility
  {
    get {
      switch (type) {
      case Type.AddBuffRatio:
      case Type.DelDebuffRatio:
      case Type.DelBuffRatio:
      case Type.AddDebuffRatio:
        return true;
      }
      return false;
    }
  }

  public int no
  {
    get { return no_; }
  }
  public string id
  {
    get { return id_; }
  }

  public string name
  {
    get { return name_; }
  }

  public string explain
  {
    get { return explain_; }
  }

  public string icon
  {
    get { return icon_; }
  }

  public Type type
  {
    get { return type_; }
  }

  public Calc calc
  {
    get { return calc_; }
  }

  public float fixedValue
  {
    get { return fixedValue_; }
  }
  public float coefValue
  {
    get { return coefValue_; }
  }
  public float bonusValue
  {
    get { return bonusValue_; }
  }
  public float limitValue
  {
    get { return limitValue_; }
  }

  public bool cure
  {
    get { return cure_; }
  }

  /// <summary>
  /// Compares only against BuffMax. Because AddHp is the first member, this agrees with IsBuffType
  /// for every defined type.
  /// </summary>
  public bool buff
  {
    get { return (int)type_ < (int)Type.BuffMax; }
  }
  /// <summary>
  /// Plain negation of buff, so BuffMax, DebuffMax and any out-of-range cast value all read as
  /// debuffs.
  /// </summary>
  public bool debuff
  {
    get { return ! buff; }
  }

  public PeriodUnit periodUnit
  {
    get { return periodUnit_; }
  }
  public float fixedPeriod
  {
    get { return fixedPeriod_; }
  }
  public float coefPeriod
  {
    get { return coefPeriod_; }
  }
  public float bonusPeriod
  {
    get { return bonusPeriod_; }
  }

  public float span
  {
    get { return span_; }
  }

  public bool dependence
  {
    get { return dependence_; }
  }

  public string option
  {
    get { return option_; }
  }

  public string option2
  {
    get { return option2_; }
  }

  public float optnum1
  {
    get { return optnum1_; }
  }

  public float optnum2
  {
    get { return optnum2_; }
  }

  /// <summary>
  /// Null unless Parse saw an "option" on an AddAtkAttr or DelAtkAttr type; then it holds the enum
  /// values parsed from that string.
  /// </summary>
  public HashSet<dmAbilityData.AttackAttr> attackAttrs
  {
    get { return attackAttr_; }
  }

  /// <summary>
  /// Null unless Parse saw an "option" on an AddMoveAttr or DelMoveAttr type; filled the same way
  /// as attackAttrs.
  /// </summary>
  public HashSet<dmMoveAttr.Tag> moveAttrs
  {
    get { return moveAttr_; }
  }

  /// <summary> ハメ技禁止用 </summary>
  public HashSet<int> multiple
  {
    // Integer set read from the JSON "multiple" field, either a single number or an array. It is
    // null when the field is absent.
    get { return multiple_; }
  }

  public bool display
  {
    get { return display_; }
  }

  public virtual bool isHudDisplay
  {
    get { return IsHudDisplay(type); }
  }

  /// <summary>
  /// True when either tag set exists. In that case ContainTag can reject a target, otherwise it
  /// always accepts.
  /// </summary>
  public bool useTag
  {
    get { return tags_ != null || divtags_ != null; }
  }

  public dmResourceData effect
  {
    get { return effect_; }
  }
      
  public dmResourceData seResource
  {
    get { return se_; }
  }

  public AudioClip se
  {
    get { return seClip_; }
  }

  /// <summary>
  /// Applies the tag filter to a target. No tags at all accepts everything. Division tags must
  /// contain div, and if there are no free tags that alone decides. Otherwise the target needs at
  /// least one personality shared with tags_. Example: divtags_ {A} and tags_ {"x"} against div A
  /// with {"y"} returns false, and with {"x","y"} returns true. A null personality set fails
  /// whenever free tags exist.
  /// </summary>
  public virtual bool ContainTag(dmElementData.DivisionType div, HashSet<string> personallities)
  {
    if (tags_ == null && divtags_ == null) {
      // 属性指定がないので技全体が効く
      return true;
    }
    if (divtags_ != null) {
      if (! divtags_.Contains(div)) {
        return false;
      }
      if (tags_ == null) {
        return true;
      }
    }
    if (personallities == null) {
      return false;
    }
    return tags_.Overlaps(personallities);
  }

  /// <summary> 効果を数値化 </summary>
  /// <param name="level"> スキルレベル（最低1） </param>
  /// <param name="maxlevel"> スキルレベルの上限 </param>
  public float  value(int level, int maxlevel)
  {
    // Linear growth from level 1. Example: fixedValue 0.1, coefValue 0.05, level 3 of 5 gives 0.1
    // + 2*0.05 = 0.2. At level 5 the bonus is added, so with bonusValue 0.2 the result is 0.1 +
    // 4*0.05 + 0.2 = 0.5.
    float v = fixedValue + (level - 1) * coefValue;
    // Uses >=, so a level above maxlevel still gets the bonus, and its linear part keeps growing
    // past the cap.
    if (level >= maxlevel) {
      v += bonusValue;
    }
    return v;
  }

  /// <summary> 発動期間を時間化 </summary>
  /// <param name="level"> スキルレベル（最低1） </param>
  /// <param name="maxlevel"> スキルレベルの上限 </param>
  public float  period(int level, int maxlevel)
  {
    // Same scheme as value for the duration. Example: fixedPeriod 5, coefPeriod 1, bonusPeriod 3
    // gives 7 at level 3 of 5 and 5 + 4 + 3 = 12 at level 5. The unit comes from periodUnit.
    return fixedPeriod + (level - 1) * coefPeriod + (level < maxlevel ? 0 : bonusPeriod);
  }

  public bool isLoadedResource
  {
    // Looks only at the sound. It is true when no sound is configured or its clip has already been
    // fetched, and it says nothing about effect_.
    get { return se_ == null || seClip_ != null; }
  }

  /// <summary>
  /// Coroutine. It first waits for the effect resource, then stops early if there is no sound or
  /// the clip is cached. Otherwise it loads the clip, and seClip_ is set only inside the load
  /// callback, so se stays null until that yield completes.
  /// </summary>
  public IEnumerator LoadResource()
  {
    if (effect_ != null) {
      yield return effect_.Load();
    }
    if (se_ == null) { yield break; }
    if (seClip_ != null) { yield break; }

    yield return se_.Load<AudioClip>((clip, rr, m) => {
        seClip_ = clip;
      });
  }

  /// <summary>
  /// Undoes LoadResource. Unloading the audio data and nulling seClip_ makes isLoadedResource false
  /// again whenever a sound resource is configured, so LoadResource must run again before se is
  /// used.
  /// </summary>
  public void ClearObject()
  {
    if (effect_ != null) {
      effect_.ClearObject();
    }
    if (seClip_ != null) {
      seClip_.UnloadAudioData();
      seClip_ = null;
    }
    if (se_ != null) {
      se_.ClearObject();
    }
  }

  /// <summary> 環境依存項目を除く統合ハッシュ値を得る </summary>
  public override int GetHashCode()
  {
    // Uses only the numeric no, so two definitions with the same no hash alike even when Equals
    // finds them different.
    return no;
  }

  /// <summary> 環境依存項目を除く統合コンペア（テストしてない） </summary>
  public override bool Equals(object obj)
  {
    // Only an object of exactly the same runtime type goes on to the typed comparison, so a
    // subclass instance never equals a base instance.
    if (this.GetType() != obj.GetType()) { return false; }
    return Equals((dmBuffData)obj);
  }

  /// <summary> 環境依存項目を除く統合コンペア（テストしてない） </summary>
  public virtual bool Equals(dmBuffData other)
  {
    // Compares the configured fields one by one and returns false at the first difference. Strings
    // that may be null are compared from both sides so that null matches only null. The sound
    // resource goes through dmResourceData.Compare. Tag sets must both be null or hold the same
    // members regardless of order.
    if (this.GetType () != other.GetType ()) { return false; }
    if (! no.Equals(other.no)) { return false; }
    if (! name.Equals(other.name)) { return false; }
    if (explain != null && ! explain.Equals(other.explain)) { return false; }
    if (explain == null && other.explain != null) { return false; }
    if (! icon.Equals(other.icon)) { return false; }
    if (! type.Equals(other.type)) { return false; }
    if (! calc.Equals(other.calc)) { return false; }
    if (! fixedValue.Equals(other.fixedValue)) { return false; }
    if (! coefValue.Equals(other.coefValue)) { return false; }
    if (! bonusValue.Equals(other.bonusValue)) { return false; }
    if (! limitValue.Equals(other.limitValue)) { return false; }
    if (! cure.Equals(other.cure)) { return false; }
    if (! periodUnit.Equals(other.periodUnit)) { return false; }
    if (! fixedPeriod.Equals(other.fixedPeriod)) { return false; }
    if (! coefPeriod.Equals (other.coefPeriod)) { return false; }
    if (! bonusPeriod.Equals(other.bonusPeriod)) { return false; }
    if (! span.Equals(other.span)) { return false; }
    if (! dependence.Equals(other.dependence)) { return false; }
    if (! display.Equals(other.display)) { return false;  }
    if (dmResourceData.Compare (se_, other.se_) != 0) { return false; }
    if (option_ != null && ! option_.Equals(other.option_)) { return false; }
    if (other.option_ != null && ! other.option_.Equals(option_)) { return false; }
    if (option2 != null && ! option2.Equals(other.option2)) { return false; }
    if (option2 == null && other.option2 != null) { return false; }
    if (tags_ != null  && other.tags_ != null) { if (! tags_.SetEquals(other.tags_)) { return false; } }
    else if (tags_ != null || other.tags_ != null) { return false; }
    // Last check. When both division sets exist, their set equality is the result. When only one
    // exists, the result is false.
    if (divtags_ != null && other.divtags_ != null) { return divtags_.SetEquals(other.divtags_); }
    if (divtags_ != null || other.divtags_ != null) { return false; }
    return true;
  }

  /// <summary> ちょっとした概要 </summary>
  public override string ToString()
  {
    // Example: no 12 with id null and name "X" gives "dmBuffData:12::X". A missing id leaves the
    // two colons adjacent.
    return "dmBuffData:" + no.ToString() + ":" + (id == null ? string.Empty : id.ToString()) + ":" + name;
  }

  /// <summary> 気晴らしにダンプ </summary>
  public string Dump()
  {
    // Convenience wrapper that starts the recursive Dump with no indent and returns the text.
    StringBuilder sb = new StringBuilder();
    Dump(sb, string.Empty);
    return sb.ToString();
  }

  /// <summary> 気晴らしにダンプ（内部）</summary>
  public void Dump(StringBuilder sb, string tab = "")
  {
    sb.Append(tab); sb.Append(ToString()); sb.Append("\n");
    tab += "  ";

    sb.Append(tab); sb.Append("icon:"); sb.Append(icon); sb.Append("\n");
    sb.Append(tab); sb.Append("type:"); sb.Append(type.ToString()); sb.Append("\n");
    sb.Append(tab); sb.Append("calc:"); sb.Append(calc.ToString()); sb.Append("\n");
    // Prints the value formula as text, such as "value:0.1 + Level * 0.05, bonus:0.2, limit:0".
    // Level is a literal word here, not a computed number.
    sb.Append(tab); sb.Append("value:"); sb.Append(fixedValue); sb.Append(" + Level * "); sb.Append(coefValue);
    sb.Append(", bonus:"); sb.Append(bonusValue); sb.Append(", limit:"); sb.Append(limitValue); sb.Append("\n");
    sb.Append(tab); sb.Append("period:"); 
    // An Eternal period has no meaningful numbers, so only its unit name is printed. Other units
    // show "fixed + Level * coef(bonus)" followed by the unit suffix.
    if (periodUnit == PeriodUnit.Eternal) {
      sb.Append(PeriodUnit2String (periodUnit)); sb.Append("\n");
    }
    else {
      sb.Append(fixedPeriod); sb.Append(" + Level * "); sb.Append(coefPeriod); sb.Append("("); sb.Append(bonusPeriod); sb.Append(")");
      sb.Append(PeriodUnit2String(periodUnit)); sb.Append("\n");
    }
    sb.Append(tab); sb.Append("cure:"); sb.Append(cure); sb.Append("\n");
    sb.Append(tab); sb.Append("span:"); sb.Append(span); sb.Append("sec\n");
    sb.Append(tab); sb.Append("dependence:"); sb.Append(dependence); sb.Append("\n");
    if (se_ != null) { sb.Append(tab); sb.Append("se:"); sb.Append(se_.ToString()); sb.Append("\n"); }
    if (effect_ != null) { sb.Append(tab); sb.Append("effect:"); sb.Append(effect_.ToString()); sb.Append("\n"); }
    if (option != null) { sb.Append(tab); sb.Append("option:"); sb.Append(option); sb.Append("\n"); }
    if (option2 != null) { sb.Append(tab); sb.Append("option2:"); sb.Append(option2); sb.Append("\n"); }
    // Lists only the free-text tags, joined by '/'. Division tags are not printed.
    if (tags_ != null) {
      sb.Append(tab); sb.Append("tag:"); bool first = true;
      foreach (var tag in tags_) {
        if (first) { first = false; }
        else { sb.Append('/'); }
        sb.Append(tag);
      }
      sb.Append("\n");
    }
  }

  /// <summary> 独自に説明文を生成する場合に使用 </summary>
  static public string DefaultExplainMessage(Type type, Calc calc, float fixedValue,
                                             PeriodUnit unitPeriod, float fixedPeriod,
                                             HashSet<string> tags, HashSet<dmElementData.DivisionType> divtags)
  {
    string explain = string.Empty;

    // 特定属性に対して
    if ((tags != null && tags.Count > 0) || (divtags != null && divtags.Count > 0)) {
      bool first = true;
      if (tags != null) {
        foreach (var o in tags) {
          if (first) { first = false; }
          else { explain += "、"; }
          explain += o;
        }
      }
      if (divtags != null) {
        foreach (var d in divtags) {
          if (first) { first = false; }
          else { explain += "、"; }
          explain += dmDivisionData.Division2Japanease(d);
        }
      }
      explain += "に対し";
    }

    // 期間
    if (fixedPeriod > 0) {
      if (unitPeriod == PeriodUnit.Time) {
        if (fixedPeriod >= 10) { explain += "長時間"; }
        else if (fixedPeriod >= 3) { explain += "中時間"; }
        else { explain += "短時間"; }
      }
      else if (unitPeriod != PeriodUnit.OneShot) {
        explain += fixedPeriod.ToString();
        explain += PeriodUnit2String(unitPeriod);
      }
    }

    // 効力
    string eft = string.Empty;
    // Fixed values never get a strength word. For Multiple the bands are >=1.0, >=0.5, >=0.3,
    // >=0.15, >=0.05 and >0. Example: 0.2 lands in the >=0.15 band and yields "中". Zero or
    // negative values leave eft empty.
    if (calc == Calc.Fixed) {
      eft = string.Empty;
    }
    else if (fixedValue >= 1.0f) {
      eft = "超絶";
    }
    else if (fixedValue >= 0.5f) {
      eft = "超";
    }
    else if (fixedValue >= 0.3f) {
      eft = "大";
    }
    else if (fixedValue >= 0.15f) {
      eft = "中";
    }
    else if (fixedValue >= 0.05f) {
      eft = "小";
    }
    else if (fixedValue > 0f) {
      eft = "極小";
    }

    // Types that state a fixed effect, such as InvalidDamage or Poison, ignore eft. BuffSpecial
    // and DebuffSpecial also drop the target and period prefix. TargetLock, the Multiple markers
    // and the Max markers have no case here and return "不明".
    switch (type) {
    case Type.AddHp:               return explain + "HP" + eft + "アップ";
    case Type.AddMaxHp:            return explain + "最大HP" + eft + "アップ";
    case Type.AddAtk:              return explain + "攻撃力" + eft + "アップ";
    case Type.AddDef:              return explain + "防御力" + eft + "アップ";
    case Type.AddActSpeed:         return explain + "行動速度" + eft + "アップ";
    case Type.AddAtkSpeed:         return explain + "攻撃速度" + eft + "アップ";
    case Type.AddMoveSpeed:        return explain + "移動速度" + eft + "アップ";
    case Type.AddAtkAttr:          return explain + "攻撃特性追加";
    case Type.AddMoveAttr:         return explain + "移動特性追加";
    case Type.AddHeal:             return explain + "回復量" + eft + "アップ";
    case Type.AddBuffRatio:        return explain + "バフ発動率上昇" + eft + "アップ";
    case Type.DelDebuffRatio:      return explain + "デバフ発動率" + eft + "ダウン";
    case Type.InvalidDamage:       return explain + "一定時間無敵になる";
    case Type.InvalidDebuff:       return explain + "一定時間状態異常が無効になる";
    case Type.Resurrect:           return explain + "死亡時に復活して一定HPを回復する";
    case Type.Drain:               return explain + "与ダメージ時HP回復";
    case Type.AddPopFrequency:     return explain + "召喚頻度アップ";
    case Type.BuffSpecial:         return "特殊効果（バフ）";
    case Type.DelHp:               return explain + "HP" + eft + "ダウン";
    case Type.DelMaxHp:            return explain + "最大HP" + eft + "ダウン";
    case Type.DelAtk:              return explain + "攻撃力" + eft + "ダウン";
    case Type.DelDef:              return explain + "防御力" + eft + "ダウン（攻撃してくる相手の攻撃力を下げる）";
    case Type.DelActSpeed:         return explain + "行動速度" + eft + "ダウン";
    case Type.DelAtkSpeed:         return explain + "攻撃速度" + eft + "ダウン";
    case Type.DelMoveSpeed:        return explain + "移動速度" + eft + "ダウン";
    case Type.DelAtkAttr:          return explain + "攻撃特性" + eft + "ダウン";
    case Type.DelMoveAttr:         return explain + "移動特性" + eft + "ダウン";
    case Type.DelHeal:             return explain + "回復量ダウン" + eft + "ダウン";
    case Type.DelBuffRatio:        return explain + "バフ発動率" + eft + "ダウン";
    case Type.AddDebuffRatio:      return explain + "デバフ発動率" + eft + "アップ";
    case Type.Poison:              return explain + "一定時間ごとにダメージを受ける";
    case Type.Slow:                return explain + "行動速度が減少する";
    case Type.Paralyze:            return explain + "一定時間行動不能になる。アクティブスキルも使えない";
    case Type.AntiAction:          return explain + "一定時間移動不能になる。攻撃はできる。";
    case Type.AntiAttack:          return explain + "一定時間攻撃を行うことができない";
    case Type.AntiMove:            return explain + "一定時間移動を行うことができない";
    case Type.DelPopFrequency:     return explain + "召喚頻度ダウン";
    case Type.Flame:               return explain + "一定時間ごとに火属性ダメージを受ける";
    case Type.Confuse:             return explain + "ランダムで移動を繰り返す。攻撃対象がいたら確率で攻撃する";
    case Type.Freeze:              return explain + "一定時間ごとに水属性ダメージを受ける";
    case Type.Seal:                return explain + "アクティブ・パッシブスキルが使用不可になる";
    case Type.Death:               return explain + "即死させる";
    case Type.InvalidBuff:         return explain + "一定時間強化を受けることができない";
    case Type.DebuffSpecial:       return "特殊効果（デバフ）";
    default:                       return "不明";
    }
  }

  /// <summary>
  /// Prefers the authored explain text. Only when it is null or empty does it fall back to a short
  /// label per type. The attribute types append the name of one parsed attribute, and all special,
  /// multiple and max markers read "特殊".
  /// </summary>
  public string summary
  {
    get {
      if (string.IsNullOrEmpty(explain)) {
        switch (type) {
        case Type.AddHp:            return "HP回復";
        case Type.AddMaxHp:         return "最大HPアップ";
        case Type.AddAtk:           return "攻撃力アップ";
        case Type.AddDef:           return "防御力アップ";
        case Type.AddActSpeed:      return "行動速度アップ";
        case Type.AddAtkSpeed:      return "攻撃速度アップ";
        case Type.AddMoveSpeed:     return "移動速度アップ";
        case Type.AddAtkAttr:       return "特性付与：" + attackAttrString;
        case Type.AddMoveAttr:      return "特性付与：" + moveAttrString;
        case Type.AddHeal:          return "回復量アップ";
        case Type.AddBuffRatio:     return "バフ発動率アップ";
        case Type.DelDebuffRatio:   return "デバフ発動率ダウン";
        case Type.InvalidDamage:    return "無敵";
        case Type.InvalidDebuff:    return "状態異常無効";
        case Type.Resurrect:        return "復活";
        case Type.TargetLock:       return "ターゲット集中";
        case Type.Drain:            return "吸血";
        case Type.AddPopFrequency:  return "ポップ頻度アップ";
        case Type.BuffSpecial:      
        case Type.BuffMultiple:     
        case Type.BuffMax:          return "特殊";
        case Type.DelHp:            return "HPダウン";
        case Type.DelMaxHp:         return "最大HPダウン";
        case Type.DelAtk:           return "攻撃力ダウン";
        case Type.DelDef:           return "防御力ダウン";
        case Type.DelActSpeed:      return "行動速度ダウン";
        case Type.DelAtkSpeed:      return "攻撃速度ダウン";
        case Type.DelMoveSpeed:     return "移動速度ダウン";
        case Type.DelAtkAttr:       return "特性無効：" + attackAttrString;
        case Type.DelMoveAttr:      return "特性無効：" + moveAttrString;
        case Type.DelHeal:          return "回復量ダウン";
        case Type.DelBuffRatio:     return "バフ発動率ダウン";
        case Type.AddDebuffRatio:   return "デバフ発動率アップ";
        case Type.DelPopFrequency:  return "ポップ頻度ダウン";
        case Type.Poison:           return "毒";
        case Type.Slow:             return "スロウ";
        case Type.Paralyze:         return "麻痺";
        case Type.AntiAction:       return "行動不能";
        case Type.AntiAttack:       return "攻撃不能";
        case Type.AntiMove:         return "移動不能";
        case Type.Flame:            return "炎上";
        case Type.Confuse:          return "混乱";
        case Type.Freeze:           return "氷結";
        case Type.Seal:             return "封印";
        case Type.Death:            return "即死";
        case Type.InvalidBuff:      return "バフ無効";
        case Type.DebuffSpecial:    
        case Type.DebuffMultiple:   
        case Type.DebuffMax:        return "特殊";
        default:                    return "特殊"; 
        }
      }
      return explain;
    }
  }

  /// <summary>
  /// Returns the suffix appended after a period number in generated text. Eternal returns a
  /// standalone word, OneShot returns an empty string, and Count or an unlisted value returns
  /// "[UNKNOWN]".
  /// </summary>
  static public string PeriodUnit2String(PeriodUnit unit)
  {
    switch (unit) {
    case PeriodUnit.Time:      return "秒";
    case PeriodUnit.Attack:    return "回攻撃";
    case PeriodUnit.Defence:   return "回防御";
    case PeriodUnit.HpLower:   return "割以下のHP";
    case PeriodUnit.HpUpper:   return "割以上のHP";
    case PeriodUnit.Skill:     return "回スキル使用";
    case PeriodUnit.Eternal:   return "永続";
    case PeriodUnit.OneShot:   return string.Empty;
    default: return "[UNKNOWN]";
    }
  }

  
  /// <summary>
  /// Key for GetHashCode and the first field in ToString. Parse requires it.
  /// </summary>
  protected int no_ = 0;

  /// <summary>
  /// Optional. Parse leaves it null when "id" is absent, and Write omits it in that case.
  /// </summary>
  protected string id_ = null;

  /// <summary> 表示用名称（日本語）</summary>
  protected string name_ = string.Empty;

  /// <summary> 表示用説明文章（日本語）</summary>
  protected string explain_ = null;

  /// <summary> アイコン画像名（null または空文字列の場合デフォルト画像が割り当てられる）</summary>
  protected string icon_ = string.Empty;

  /// <summary> 種類 </summary>
  protected Type type_ = Type.BuffSpecial;

  /// <summary> 計算フラグ </summary>
  protected Calc calc_;

  /// <summary> 固定値 </summary>
  protected float fixedValue_ = 0;

  /// <summary> レベル値 </summary>
  protected float coefValue_ = 0;

  /// <summary> レベルMAXで加算の数値 </summary>
  protected float bonusValue_ = 0;

  /// <summary> 計算値上限（経過ターンを使用してバフ的なものに） </summary>
  protected float limitValue_ = 0;
  
  /// <summary> 回復可能 </summary>
  protected bool cure_ = true;

  /// <summary> 期間の単位（バフ・デバフ特性の付与、及び発動率変動 </summary>
  protected PeriodUnit periodUnit_ = PeriodUnit.Time;

  /// <summary> 固定期間</summary>
  protected float fixedPeriod_ = 0;

  /// <summary> レベル値 </summary>
  protected float coefPeriod_ = 0;

  /// <summary> レベルMAXで加算の数値 </summary>
  protected float bonusPeriod_ = 0;

  /// <summary> 対象の発動間隔 </summary>
  protected float span_ = 0;

  /// <summary> 依存フラグ</summary>
  protected bool dependence_ = false;

  /// <summary> 補助文字列項目（オプション目的には文字列が付与される場合が有る・スキルなどで使用） </summary>
  protected string option_ = null;

  /// <summary> 補助文字列項目（オプション目的には文字列が付与される場合が有る・スキルなどで使用） </summary>
  protected string option2_ = null;

  /// <summary> 補助文字列から float の数値化したもの（option_ == null の場合は 0 </summary>
  protected float optnum1_ = 0;

  /// <summary> 補助文字列から float の数値化したもの（option_ == null の場合は 0 </summary>
  protected float optnum2_ = 0;

  /// <summary> 補助文字列から なりきり属性値化したもの </summary>
  private HashSet<dmAbilityData.AttackAttr> attackAttr_ = null;

  /// <summary> 補助文字列から なりきり移動特性化したもの </summary>
  private HashSet<dmMoveAttr.Tag> moveAttr_ = null;

  /// <summary> 属性配列 </summary>
  protected HashSet<string> tags_ = null;

  /// <summary> 大元の属性配列 </summary>
  protected HashSet<dmElementData.DivisionType> divtags_ = null;

  /// <summary> バフデバフを重複禁止するよう </summary>
  protected HashSet<int> multiple_ = null;

  /// <summary> HUD表示させるかどうか </summary>
  protected bool display_;

  /// <summary> バフデバフ自体に紐づくエフェクトを用意する場合（発動時に再生される） </summary>
  protected dmResourceData effect_;

  /// <summary> バフデバフが発動する時に再生されるSEを用意する場合 </summary>
  protected dmResourceData se_;

  /// <summary> SE設定時のクリップ </summary>
  protected AudioClip seClip_ = null;
  
  #region json
  
  /// <summary>
  /// Fills this instance from one JSON object and returns false on the first malformed field,
  /// mostly through JsonTool.Log. "type", "no" and "name" are required. Every other field is reset
  /// to a default when absent, so an instance reused for a second Parse does not keep the earlier
  /// values. Type is read before icon and option because both branch on it.
  /// </summary>
  virtual public bool Parse(JSONObject json)
  {
    if (! json.IsObject) { return false; }
    if (! json.HasField("type")) { return false; }
    if (! json.GetField(ref no_, "no")) { return JsonTool.Log("no"); }
    if (! json.GetField(ref name_, "name")) { return JsonTool.Log("name"); }
    if (! JsonTool.TryParse(json["type"], ref type_)) { return JsonTool.Log("broken format: type[" + json.ToString() + "]"); } 
    // icon_ is cleared first so that an absent or empty "icon" falls through to DefaultIconName
    // rather than keeping the field initializer's value.
    icon_ = null;
    if (json.HasField("icon")) {
      if (! json.GetField(ref icon_, "icon")) { return JsonTool.Log("icon"); }
    }
    if (icon_ == null || icon_ == string.Empty) { icon_ = DefaultIconName(type); }
    if (json.HasField("id")) {
      if (! json.GetField(ref id_, "id")) { return JsonTool.Log("id"); }
    }
    else { id_ = null; }
    if (json.HasField("calc")) {
      if (! JsonTool.TryParse(json["calc"], ref calc_)) { return JsonTool.Log("broken format: calc" + json.ToString()); }
    }
    else {
      calc_ = Calc.Multiple;
    }

    if (json.HasField("fixedValue")) {
      if (! json.GetField(ref fixedValue_, "fixedValue")) { return JsonTool.Log("broken format: fixedValue"); }
    }
    else {
      fixedValue_ = 0;
    }
    if (json.HasField("coefValue")) {
      if (! json.GetField(ref coefValue_, "coefValue")) { return JsonTool.Log("broken format: coefValue"); }
    }
    else {
      coefValue_ = 0;
    }
    if (json.HasField("bonusValue")) {
      if (! json.GetField(ref bonusValue_, "bonusValue")) { return JsonTool.Log("broken format: bonusValue"); }
    }
    else {
      bonusValue_ = 0;
    }

    if (json.HasField("limitValue")) {
      if (! json.GetField(ref limitValue_, "limitValue")) { return JsonTool.Log("broken format: limitValue"); }
    }
    else {
      limitValue_ = 0;
    }

    if (json.HasField("periodUnit")) {
      if (! JsonTool.TryParse(json["periodUnit"], ref periodUnit_)) { return JsonTool.Log("broken format: periodUnit => " + json.ToString()); }
    }
    else {
      periodUnit_ = PeriodUnit.Time;
    }

    if (json.HasField("fixedPeriod")) {
      if (! json.GetField(ref fixedPeriod_, "fixedPeriod")) { return JsonTool.Log("broken format: fixedPeriod"); }
    }
    else {
      fixedPeriod_ = 0;
    }
    if (json.HasField("coefPeriod")) {
      if (! json.GetField(ref coefPeriod_, "coefPeriod")) { return JsonTool.Log("broken format: coefPeriod"); }
    }
    else {
      coefPeriod_ = 0;
    }
    if (json.HasField("bonusPeriod")) {
      if (! json.GetField(ref bonusPeriod_, "bonusPeriod")) { return JsonTool.Log("broken format: bonusPeriod"); }
    }
    else {
      bonusPeriod_ = 0;
    }

    if (json.HasField("cure")) {
      if (! json.GetField(ref cure_, "cure")) { return JsonTool.Log("broken format:cure"); }
    }
    else {
      cure_ = true;
    }

    if (json.HasField("span")) {
      if (! json.GetField(ref span_, "span")) { return JsonTool.Log("broken format:span"); }
    }
    else {
      span_ = 0;
    }
    if (json.HasField("dependence")) {
      if (! json.GetField(ref dependence_, "dependence")) { return JsonTool.Log("broken format:dependence"); }
    }
    else {
      dependence_ = false;
    }

    if (json.HasField("explain")) {
      if (! json.GetField(ref explain_, "explain")) { return JsonTool.Log("explain"); }
    }

    // A sound resource is created only when the JSON passes IsValidResourceJson. Otherwise se_ is
    // null and isLoadedResource reports true.
    if (json.HasField("se") && dmResourceData.IsValidResourceJson(json["se"])) {
      se_ = new dmResourceData();
      if (! se_.Parse(json["se"], "se/")) { return JsonTool.Log("broken format: se"); }
    }
    else {
      se_ = null;
    }
    // Any cached clip is dropped because the sound may have changed, so LoadResource has to run
    // again after a reparse.
    seClip_ = null;
    if (json.HasField("effect")) {
      // A numeric 0 is accepted as an explicit "no effect". Any other value that is not a valid
      // resource description also ends up as null instead of failing the parse.
      if (json["effect"].IsNumber && json["effect"].i == 0) {
        effect_ = null;
      }
      else if (dmResourceData.IsValidResourceJson(json["effect"])) {
        effect_ = new dmResourceData();
        if (! effect_.Parse(json["effect"], "effect/", "buff")) { return JsonTool.Log("broken format: effect"); }
      }
      else {
        effect_ = null;
      }
    }
    else {
      effect_ = null;
    }
    attackAttr_ = null;
    moveAttr_ = null;
    option_ = null;
    option2_ = null;
    // option may be a string or a number. A number is turned back into text, so option always
    // holds a string and optnum1_ is derived from it.
    if (json.HasField("option")) {
      if (json["option"].IsString) {
        option_ = json["option"].str;
      }
      else if (json["option"].IsNumber) {
        option_ = json["option"].f.ToString();
      }
      else { return JsonTool.Log("option"); }
      // Parses with the invariant culture and allows thousands separators. Example: "1,500" gives
      // 1500 and "Fire" gives 0, so non-numeric options read as zero.
      if (! float.TryParse(option_, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out optnum1_)) { optnum1_ = 0; }
      // Uses the type parsed above. Only the four attribute types interpret the option as a list
      // of enum names, and a single unknown name fails the whole parse.
      switch (type) {
      case Type.AddAtkAttr:
      case Type.DelAtkAttr:
        attackAttr_ = new HashSet<dmAbilityData.AttackAttr>();
        if (! ParseAttr(option, ref attackAttr_)) { return JsonTool.Log("option parse by attackattr:" + option); }
        break;
      case Type.AddMoveAttr:
      case Type.DelMoveAttr:
        moveAttr_ = new HashSet<dmMoveAttr.Tag>();
        if (! ParseAttr(option, ref moveAttr_)) { return JsonTool.Log("option parse by moveattr:" + option); }
        break;
      }
    }

    // Same rules as option, except that it never builds attribute sets. Its numeric form goes to
    // optnum2_.
    if (json.HasField("option2")) {
      var opt = json["option2"];
      if (opt.IsString) {
        option2_ = opt.str;
      }
      else if (opt.IsNumber) {
        option2_ = opt.f.ToString();
      }
      else { return JsonTool.Log("option2 MUST BE LITERAL:" + opt.ToString()); }
      if (! float.TryParse(option2_, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out optnum2_)) { optnum2_ = 0; }
    }

    if (json.HasField("display")) {
      if (! json.GetField(ref display_, "display")) { return JsonTool.Log("display"); }
    }
    else {
      display_ = true;
    }

    // A single number yields a one-element set and an array yields one entry per element, so [3,5]
    // gives {3,5}. Any non-number in the array fails the parse, and other JSON kinds leave an
    // empty set.
    multiple_ = null;
    if (json.HasField("multiple")) {
      multiple_ = new HashSet<int>();
      var mt = json["multiple"];
      if (mt.IsNumber) {
        multiple_.Add((int)mt.i);
      }
      else if (mt.IsArray) {
        foreach (var v in mt.list) {
          if (! v.IsNumber) { return JsonTool.Log("multiple is not integer array"); }
          multiple_.Add((int)v.i);
        }
      }
    }

    divtags_ = null;
    tags_ = null;
    JSONObject tags = null;
    // "tag" wins when both spellings are present. A JSON null means no tags.
    if (json.HasField("tag")) { tags = json["tag"]; }
    else if (json.HasField("tags")) { tags = json["tags"]; }
    if (tags != null && ! tags.IsNull) {
      // Each string is first tried as a division name. Matches go into divtags_ and everything
      // else into tags_ as free text. Example: ["<division name>", "foo"] fills both sets with one
      // entry each. A set stays null when nothing lands in it, which ContainTag and useTag depend
      // on.
      if (tags.IsString) {
        dmElementData.DivisionType d = dmElementData.DivisionType.Void;
        if (dmDivisionData.TryString2Division(tags.str, ref d)) {
          divtags_ = new HashSet<dmElementData.DivisionType>();
          divtags_.Add(d);
        }
        else {
          tags_ = new HashSet<string>();
          tags_.Add(tags.str);
        }
      }
      else if (tags.IsArray) {
        foreach (var str in tags.list) {
          if (! str.IsString) { return JsonTool.Log("tag must be string:" + tags.ToString()); }
          dmElementData.DivisionType d = dmElementData.DivisionType.Void;
          if (dmDivisionData.TryString2Division(str.str, ref d)) {
            if (divtags_ == null) { divtags_ = new HashSet<dmElementData.DivisionType>(); }
            divtags_.Add(d);
          }
          else {
            if (tags_ == null) { tags_ = new HashSet<string>(); }
            tags_.Add(str.str);
          }
        }
      }
      else {
        return JsonTool.Log("tag must be string:" + tags.ToString());
      }
    }

    // An empty explain is stored as null so that summary falls back to the type label and Write
    // omits the field.
    if (string.IsNullOrEmpty(explain_)) {
      explain_ = null;
    }

    return true;
  }

  /// <summary>
  /// Here Type is this method's type parameter, not the nested enum. Commas take priority as
  /// separators, then spaces, otherwise the whole string is one name. Each piece is trimmed and
  /// parsed with Enum.Parse. Example: "A, B" splits on the comma into "A" and "B". The first name
  /// that does not parse returns false.
  /// </summary>
  protected bool ParseAttr<Type>(string option, ref HashSet<Type> attrs)
  {
    if (option.IndexOf(',') >= 0) {
      foreach (var o in option.Split(',')) {
        Type attr;
        try {
          attr = (Type)Enum.Parse(typeof(Type), o.Trim());
        }
        catch (ArgumentException) {
          return false;
        }
        attrs.Add(attr);
      }
    }
    else if (option.IndexOf(' ') >= 0) {
      foreach (var o in option.Split(' ')) {
        Type attr;
        try {
          attr = (Type)Enum.Parse(typeof(Type), o.Trim());
        }
        catch (ArgumentException) {
          return false;
        }
        attrs.Add(attr);
      }
    }
    else {
      Type attr;
      try {
        attr = (Type)Enum.Parse(typeof(Type), option.Trim());
      }
      catch (ArgumentException) {
        return false;
      }
      attrs.Add(attr);
    }
    return true;
  }

  /// <summary>
  /// Emits the fields that Parse reads, under the same keys. Optional strings and resources are
  /// written only when present, and calc and type are written as enum names that JsonTool.TryParse
  /// reads back.
  /// </summary>
  virtual public void Write(JsonTool.Writer writer)
  {
    writer.BeginObject();
    {
      writer.Write("no", no);
      if (id != null) {
        writer.Write("id", id);
      }
      writer.Write("name", name);
      if (explain != null) {
        writer.Write("explain", explain);
      }
      writer.Write("icon", icon);
      writer.Write("type", type.ToString());
      writer.Write("calc", calc.ToString());
      writer.Write("fixedValue", fixedValue);
      writer.Write("coefValue", coefValue);
      writer.Write("bonusValue", bonusValue);
      writer.Write("limitValue", limitValue);

      writer.Write("cure", cure);
      writer.Write("periodUnit", periodUnit);
      writer.Write("fixedPeriod", fixedPeriod);
      writer.Write("coefPeriod", coefPeriod);
      writer.Write("bonusPeriod", bonusPeriod);
      writer.Write("span", span);
      writer.Write("dependence", dependence);

      writer.Write("display", display);
      // Both tag sets go into one "tags" array, free tags first, with divisions written as their
      // Division2Japanease names. On reading, Parse sorts each string back into a set through
      // TryString2Division.
      if (tags_ != null || divtags_ != null) {
        writer.Write("tags");
        writer.BeginArray();
        if (tags_ != null) {
          foreach (var tag in tags_) {
            writer.Write(tag);
          }
        }
        if (divtags_ != null) {
          foreach (var div in divtags_) {
            writer.Write(dmDivisionData.Division2Japanease(div));
          }
        }
        writer.EndArray();
      }

      if (se_ != null) { writer.Write("se", se_); }
      if (effect_ != null) { writer.Write("effect", effect_); }
      if (option != null) { writer.Write("option", option); }
      if (option2 != null) { writer.Write("option2", option2); }
    }
    writer.EndObject();
  }

  #endregion

  /// <summary>
  /// Ignores the type and always returns the same generic icon name. Parse applies it when "icon"
  /// is missing or empty.
  /// </summary>
  static private string DefaultIconName(Type type)
  {
    return "ic_status_etc";
  }


  /// <summary>
  /// Shows only one attribute: the first that the HashSet enumeration yields, and HashSet does not
  /// guarantee that order. A null or empty set gives "なし".
  /// </summary>
  private string attackAttrString
  {
    get {
      if (attackAttrs == null) {
        return "なし";
      }
      foreach (var attr in attackAttrs) {
        return dmAbilityData.AttackAttrToJapanease (attr);
      }
      return "なし";
    }
  }

  /// <summary>
  /// Same pattern as attackAttrString for move attributes, converted with dmMoveAttr.AttrToString.
  /// </summary>
  private string moveAttrString
  {
    get {
      if (moveAttrs == null) {
        return "なし";
      }
      foreach (var attr in moveAttrs) {
        return dmMoveAttr.AttrToString(attr);
      }
      return "なし";
    }
  }
}
