/*
 * Holds the values of one character instance: number, level, experience, maten stage, HP/ATK
 * offsets, flags and skill levels. The species data is looked up from dmElementDataSet by element
 * number. Every factory and Parse go through Setup, and Setup calls SetElement, so changing the
 * element always re-fetches elem_, re-clones the attack data and rebuilds the skill list at the
 * current levels. Parse reads every field into locals before changing anything. maxHp and atk are
 * computed from the element's growth plus an offset. The growth checks compare MASO tables and
 * item counts against what the caller passes in. Write emits the same keys Parse reads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// プレイヤーが所持するキャラクター(ダイモン、モンスター、魔法陣、ギミック)の個体データ。
/// 種族ごとの定義は dmElementData (elem) にあり、ここでは個体ごとの値
/// (個体No、レベル、経験値、魔転段階、スキルレベル、ロック等のフラグ) を持つ。
/// クエスト中の敵・助っ人・魔王の扉・障害物も同じクラスで表す。
///
/// サーバーから届くキャラクターのJSON (Parse / Write):
///   characterNo : long   個体No (必須)
///   elementNo   : int    エレメントNo (新規の個体では必須)
///   exp         : int    累積経験値
///   level       : int    レベル (無ければ exp と経験値テーブルから求める)
///   maxLevel    : int    最大レベル (無ければレア度と魔転段階から求める)
///   maten       : int    魔転段階
///   hpCoef      : int    HP補正値 (fixedParam の時はHPそのもの)
///   atkCoef     : int    ATK補正値 (fixedParam の時はATKそのもの)
///   activeSkill : int    アクティブスキルレベル
///   passiveSkill: [int]  パッシブスキルレベル (エレメントのパッシブスキル順)
///   lock        : bool   ロック
///   fav         : bool   お気に入り
///   new         : bool   NEW表示
///   welcomeDate : string 入手日時
///   name        : string 表示名 (任意)
///   fixedParam  : bool   HP/ATKを固定値で持つ (任意)
/// 既存の個体に Parse した場合、JSONに無い項目は今の値のまま残る。
/// </summary>
public class dmCharacter : JsonTool.IJsonConvetable
{
    /// <summary>
    /// 0 for gates and obstacles, which lockable rejects.
    /// </summary>
    long characterNo_;
    int elementNo_;
    /// <summary>
    /// Null when the element number is not in dmElementDataSet. maxHp, atk, name, hasModel,
    /// CanRealtimeEvolve and canLimitBreak check for that.
    /// </summary>
    dmElementData elem_;
    int exp_;
    int level_ = 1;
    int maxLevel_;
    /// <summary>
    /// An offset added to the element's HP growth, or the HP itself when fixedParam_ is set.
    /// </summary>
    int hpCoef_;
    int atkCoef_;
    int maten_;
    bool favFlag_;
    bool lockFlag_;
    bool newFlag_;
    /// <summary>
    /// Parse and Write use this rather than newFlag_, so a temporary SetNewFlag value never reaches
    /// JSON.
    /// </summary>
    bool savedNewFlag_; // サーバーから届いたNEWフラグ (SetNewFlag の一時表示から戻す先)
    bool fixedParam_;
    string name_;
    DateTime welcomeDate_;
    dmFriendKind friendKind_ = dmFriendKind.None;

    dmActiveSkillData activeSkill_;
    /// <summary>
    /// Clone copies it, and Write falls back to its level so a guest's active skill level is kept.
    /// </summary>
    dmActiveSkillData removedActiveSkill_; // 助っ人として外したアクティブスキル
    List<dmPassiveSkillData> passiveSkills_ = new List<dmPassiveSkillData>();
    /// <summary>
    /// This instance's own Clone of the element's attack data, replaced on every SetElement.
    /// </summary>
    dmAttackData attack_;

    /// <summary>
    /// Starts at level 1 with no element, so a Parse onto it needs an elementNo key.
    /// </summary>
    public dmCharacter()
    {
    }

    //----------------
    // 生成
    //----------------
    public static dmCharacter Create(long characterNo, int elementNo, int exp, int level, int maxLevel, int hpCoef, int atkCoef, int maten,
                                     bool favFlag = false, bool lockFlag = false, bool newFlag = false)
    {
        // The new instance has no skills yet, so SetElement inside Setup gives the active skill
        // and every passive skill level 1.
        var chara = new dmCharacter();
        chara.Setup(characterNo, elementNo, exp, level, maxLevel, hpCoef, atkCoef, maten, favFlag, lockFlag, newFlag);
        return chara;
    }

    /// <summary>
    /// 魔王の扉。HPは扉の定義の値で固定。
    /// </summary>
    public static dmCharacter CreateGate(dmQuestData.dmGateData data)
    {
        var chara = new dmCharacter();
        // characterNo 0, level and maxLevel 1, and fixedParam true, so maxHp returns data.maxHp as
        // stored in hpCoef and atk is 0.
        chara.Setup(0, data.elementNo, 0, 1, 1, data.maxHp, 0, 0, false, false, false, true);
        return chara;
    }

    /// <summary>
    /// 障害物。HPは配置データの値で固定。
    /// </summary>
    public static dmCharacter CreateObstacle(dmFloorData.dmObstacleData data)
    {
        var chara = new dmCharacter();
        // Built the same way as a gate: fixed HP from the placement data and zero attack.
        chara.Setup(0, data.elementNo, 0, 1, 1, data.maxHp, 0, 0, false, false, false, true);
        return chara;
    }

    /// <summary>
    /// 個体の値を設定する。maxLevel が 0 以下ならレア度と魔転段階からの既定値。
    /// fixedParam の時 hpCoef / atkCoef はHP / ATKそのもの。スキルはレベル1で用意する。
    /// </summary>
    public void Setup(long characterNo, int elementNo, int exp, int level, int maxLevel, int hpCoef, int atkCoef, int maten,
                      bool favFlag, bool lockFlag, bool newFlag, bool fixedParam = false)
    {
        this.characterNo_ = characterNo;
        this.exp_ = exp;
        this.level_ = level;
        this.hpCoef_ = hpCoef;
        this.atkCoef_ = atkCoef;
        this.maten_ = maten;
        this.favFlag_ = favFlag;
        this.lockFlag_ = lockFlag;
        this.newFlag_ = newFlag;
        // Setup overwrites both flags, so any temporary SetNewFlag value is lost here.
        this.savedNewFlag_ = newFlag;
        this.fixedParam_ = fixedParam;
        // Must come after maten_ is set and before SetDefaultMaxLevel, which reads elem_ and
        // maten_.
        SetElement(elementNo);
        if (maxLevel > 0)
        {
            this.maxLevel_ = maxLevel;
        }
        else
        {
            SetDefaultMaxLevel();
        }
        // Keeps level within maxLevel by raising the cap, e.g. level 60 with a default cap of 50
        // gives maxLevel 60.
        if (this.maxLevel_ < this.level_)
        {
            this.maxLevel_ = this.level_;
        }
    }

    public dmCharacter Clone()
    {
        // MemberwiseClone shares references, so the lines below give the copy its own skills,
        // passive list and attack data. elem_ still points to the same element data.
        var copy = (dmCharacter)this.MemberwiseClone();
        copy.activeSkill_ = this.activeSkill_ == null ? null : (dmActiveSkillData)this.activeSkill_.Clone();
        copy.removedActiveSkill_ = this.removedActiveSkill_ == null ? null : (dmActiveSkillData)this.removedActiveSkill_.Clone();
        copy.passiveSkills_ = new List<dmPassiveSkillData>();
        foreach (var p in this.passiveSkills_)
        {
            copy.passiveSkills_.Add((dmPassiveSkillData)p.Clone());
        }
        copy.attack_ = this.attack_ == null ? null : (dmAttackData)this.attack_.Clone();
        return copy;
    }

    //----------------
    // 個体の値
    //----------------
    public long characterNo { get { return this.characterNo_; } }
    public int elementNo { get { return this.elementNo_; } }
    public dmElementData elem { get { return this.elem_; } }
    public dmElementData.ElementType elemtype { get { return this.elem_.type; } }
    public int exp { get { return this.exp_; } }
    public int level { get { return this.level_; } }
    public int maxLevel { get { return this.maxLevel_; } }
    public int hpCoef { get { return this.hpCoef_; } }
    public int atkCoef { get { return this.atkCoef_; } }
    public int maten { get { return this.maten_; } }
    public bool favFlag { get { return this.favFlag_; } }
    public bool lockFlag { get { return this.lockFlag_; } }
    public bool newFlag { get { return this.newFlag_; } }
    public bool fixedParam { get { return this.fixedParam_; } }
    public DateTime welcomeDate { get { return this.welcomeDate_; } }
    public dmFriendKind friendKind { get { return this.friendKind_; } }
    public bool friendFlag { get { return this.friendKind_ != dmFriendKind.None; } }

    public string name
    {
        get
        {
            // Parse stores an empty name as null, so an empty name falls back to the element's
            // name.
            if (this.name_ != null) return this.name_;
            return this.elem_ == null ? string.Empty : this.elem_.name;
        }
    }

    /// <summary>
    /// 最大HP。レベルによる成長値 + 補正値。fixedParam の時は補正値がそのまま最大HP。
    /// </summary>
    public int maxHp
    {
        get
        {
            // With no element the offset is returned as is. Otherwise growth is added, e.g.
            // CalcMaxHp(level) 500 plus hpCoef 20 gives 520.
            if (this.fixedParam_ || this.elem_ == null) return this.hpCoef_;
            return this.elem_.CalcMaxHp(this.level_) + this.hpCoef_;
        }
    }

    /// <summary>
    /// 攻撃力。maxHp と同じ決め方。
    /// </summary>
    public int atk
    {
        get
        {
            if (this.fixedParam_ || this.elem_ == null) return this.atkCoef_;
            return this.elem_.CalcAtk(this.level_) + this.atkCoef_;
        }
    }

    /// <summary>
    /// 秒間攻撃力: 攻撃力 / (攻撃間隔 + 攻撃モーション時間)
    /// </summary>
    public float dps
    {
        get
        {
            if (this.attack_ == null) return 0f;
            // One attack cycle is the interval plus the motion time, e.g. atk 300 with period 1.2
            // and speed 0.3 gives 200 per second.
            float cycle = this.attack_.period + this.attack_.speed;
            // A zero or negative cycle gives 0 instead of dividing by it.
            if (cycle <= 0f) return 0f;
            return this.atk / cycle;
        }
    }

    //----------------
    // エレメントの値
    //----------------
    public int rarity { get { return this.elem_.rarity; } }
    public dmElementData.DivisionType division { get { return this.elem_.division; } }
    public HashSet<string> personalities { get { return this.elem_.personalities; } }
    public HashSet<string> firstTarget { get { return this.elem_.firstTarget; } }
    public HashSet<dmElementData.DivisionType> firstTargetDivision { get { return this.elem_.firstTargetDivision; } }
    public bool firstTargetLongRange { get { return this.elem_.firstTargetLongRange; } }
    public bool hasModel { get { return this.elem_ != null && this.elem_.hasModel; } }
    public bool CanRealtimeEvolve { get { return this.elem_ != null && this.elem_.CanRealtimeEvolve; } }
    public int baseElementNo { get { return this.elem_.baseElementNo; } }

    /// <summary>
    /// 通常攻撃 (エレメントの攻撃データの個体用の写し)
    /// </summary>
    public dmAttackData attack { get { return this.attack_; } }

    public string baseElementId
    {
        get
        {
            // Falls back to this element's own id when the base element number is not found.
            var baseElem = dmElementDataSet.Get().Find(this.baseElementNo);
            return baseElem != null ? baseElem.id : this.elem_.id;
        }
    }

    /// <summary>
    /// 図鑑No。魔転後のエレメントでも元のエレメントの図鑑Noを使う。
    /// </summary>
    public int dictionary
    {
        get
        {
            // Uses the same fallback as baseElementId when the base element is missing.
            var baseElem = dmElementDataSet.Get().Find(this.baseElementNo);
            return baseElem != null ? baseElem.dictionary : this.elem_.dictionary;
        }
    }

    /// <summary>
    /// 自分の所持キャラクターだけロックを切り替えられる
    /// </summary>
    public bool lockable
    {
        get
        {
            // Friends, gates and obstacles (characterNo 0), and any number the player does not
            // hold in dmPlayer.Instance.characters all return false.
            return !this.friendFlag && this.characterNo_ > 0 && dmPlayer.Instance.characters.ContainsKey(this.characterNo_);
        }
    }

    //----------------
    // スキル
    //----------------
    public dmActiveSkillData activeSkill { get { return this.activeSkill_; } }
    public List<dmPassiveSkillData> passiveSkills { get { return this.passiveSkills_; } }
    public int passiveSkillCount { get { return this.passiveSkills_.Count; } }

    public dmPassiveSkillData passiveSkill(int index)
    {
        // The List indexer throws for an index outside 0 to passiveSkillCount - 1.
        return this.passiveSkills_[index];
    }

    /// <summary>
    /// 全てのスキルが最大レベル
    /// </summary>
    public bool isMaxSkillLevel
    {
        get
        {
            // A missing active skill counts as maxed, and an empty passive list also passes, so a
            // skill-less character returns true.
            if (this.activeSkill_ != null && this.activeSkill_.level < dmParams.MaxCharaSkillLevel) return false;
            foreach (var p in this.passiveSkills_)
            {
                if (p.level < dmParams.MaxCharaSkillLevel) return false;
            }
            return true;
        }
    }

    /// <summary>
    /// エレメントのスキルを写してレベルを設定する。passiveLevels が足りない分はレベル1。
    /// </summary>
    public void SetupSkillLevel(int activeLevel, List<int> passiveLevels)
    {
        // Clears removedActiveSkill_ as well, so a guest skill set aside earlier is dropped on
        // every rebuild.
        this.activeSkill_ = null;
        this.removedActiveSkill_ = null;
        this.passiveSkills_ = new List<dmPassiveSkillData>();
        // With no element the character is left with no skills at all.
        if (this.elem_ == null)
        {
            return;
        }
        if (this.elem_.activeSkill != null)
        {
            this.activeSkill_ = (dmActiveSkillData)this.elem_.activeSkill.Clone();
            this.activeSkill_.level = ClampSkillLevel(activeLevel);
        }
        if (this.elem_.passiveSkills != null)
        {
            for (int i = 0; i < this.elem_.passiveSkills.Count; ++i)
            {
                var p = (dmPassiveSkillData)this.elem_.passiveSkills[i].Clone();
                // Levels are taken by position and clamped, e.g. passiveLevels [3] for an element
                // with two passives gives levels 3 and 1, and a level of 0 becomes 1.
                p.level = ClampSkillLevel(passiveLevels != null && i < passiveLevels.Count ? passiveLevels[i] : 1);
                this.passiveSkills_.Add(p);
            }
        }
    }

    /// <summary>
    /// 渡されたスキルのレベルを引き継ぐ。active が null ならアクティブスキルを外す
    /// (助っ人はアクティブスキルを使えない。RestoreGuestActiveSkill で戻す)。
    /// </summary>
    public void SetupSkillLevel(dmActiveSkillData active, List<dmPassiveSkillData> passives)
    {
        // Only the levels of the passed skills are used; the skill objects themselves come from
        // the element.
        List<int> passiveLevels = null;
        if (passives != null)
        {
            passiveLevels = new List<int>();
            foreach (var p in passives)
            {
                passiveLevels.Add(p.level);
            }
        }
        // A null active skill still builds the element's active skill, at level 1, so it can be
        // set aside below.
        SetupSkillLevel(active != null ? active.level : 1, passiveLevels);
        if (active == null && this.activeSkill_ != null)
        {
            // Moved aside rather than dropped, so Write still records its level and
            // RestoreGuestActiveSkill can bring it back.
            this.removedActiveSkill_ = this.activeSkill_;
            this.activeSkill_ = null;
        }
    }

    /// <summary>
    /// 助っ人として外したアクティブスキルを戻す
    /// </summary>
    public void RestoreGuestActiveSkill()
    {
        // Does nothing when an active skill is present or nothing was set aside, so repeated calls
        // are harmless.
        if (this.activeSkill_ == null && this.removedActiveSkill_ != null)
        {
            this.activeSkill_ = this.removedActiveSkill_;
            this.removedActiveSkill_ = null;
        }
    }

    static int ClampSkillLevel(int level)
    {
        // Every skill level this class stores passes through here, keeping it in 1 to
        // dmParams.MaxCharaSkillLevel.
        return Mathf.Clamp(level, 1, dmParams.MaxCharaSkillLevel);
    }

    //----------------
    // 設定
    //----------------
    /// <summary>
    /// エレメントを差し替える。スキルは今のレベルのまま新しいエレメントのものになる。
    /// </summary>
    public void SetElement(int elementNo)
    {
        // The levels are captured before elem_ changes because SetupSkillLevel rebuilds the list
        // from the new element. Old passives [4, 2] on an element with three passives become 4, 2,
        // 1.
        int activeLevel = this.activeSkill_ != null ? this.activeSkill_.level : 1;
        List<int> passiveLevels = new List<int>();
        foreach (var p in this.passiveSkills_)
        {
            passiveLevels.Add(p.level);
        }

        this.elementNo_ = elementNo;
        // When the number is unknown, elem_, attack_ and all skills end up null or empty, and only
        // a warning is logged.
        this.elem_ = dmElementDataSet.Get().Find(elementNo);
        if (this.elem_ == null)
        {
            Debug.LogWarning("dmCharacter: element not found:" + elementNo);
        }
        this.attack_ = (this.elem_ == null || this.elem_.attackData == null) ? null : (dmAttackData)this.elem_.attackData.Clone();
        SetupSkillLevel(activeLevel, passiveLevels);
    }

    /// <summary>
    /// 最大レベルをレア度と魔転段階からの既定値にする
    /// </summary>
    public void SetDefaultMaxLevel()
    {
        if (this.elem_ == null)
        {
            // Without an element the cap equals the current level.
            this.maxLevel_ = this.level_;
            return;
        }
        // The cap depends on the element type, its base rarity and the current maten stage, so
        // SetMaten alone does not change maxLevel_.
        this.maxLevel_ = dmElementData.CalcBaseLimitLevelFromRarity(this.elem_.type, this.elem_.baseRarity, this.maten_);
    }

    /// <summary>
    /// These setters write the field directly without range checks. SetLevel leaves exp and
    /// maxLevel as they are, and the HP/ATK offsets stay fixed, so maxHp and atk follow the new
    /// level.
    /// </summary>
    public void SetLevel(int level) { this.level_ = level; }
    public void SetExp(int exp) { this.exp_ = exp; }
    public void SetMaxLevel(int maxLevel) { this.maxLevel_ = maxLevel; }
    public void SetMaten(int maten) { this.maten_ = maten; }
    public void SetName(string name) { this.name_ = name; }
    public void SetWelcomeDate(DateTime date) { this.welcomeDate_ = date; }
    public void SetFriendCharacter(dmFriendKind kind) { this.friendKind_ = kind; }

    /// <summary>
    /// HP/ATKを固定値で持つかどうかを切り替える。補正値はそのまま (SetPref で設定し直す)。
    /// </summary>
    public void SetFixedParam(bool fixedParam) { this.fixedParam_ = fixedParam; }

    /// <summary>
    /// 最大HPと攻撃力がこの値になるよう補正値を決める
    /// </summary>
    public void SetPref(int maxHp, int atk)
    {
        // The inverse of maxHp and atk. With fixed parameters or no element, the values are stored
        // as they are.
        if (this.fixedParam_ || this.elem_ == null)
        {
            this.hpCoef_ = maxHp;
            this.atkCoef_ = atk;
        }
        else
        {
            // Offsets are tied to the current level, e.g. wanting maxHp 520 where CalcMaxHp gives
            // 500 stores 20. A later level change then moves maxHp.
            this.hpCoef_ = maxHp - this.elem_.CalcMaxHp(this.level_);
            this.atkCoef_ = atk - this.elem_.CalcAtk(this.level_);
        }
    }

    /// <summary>
    /// NEW表示を一時的に変える (UpdateNewFlag で元の値に戻る)
    /// </summary>
    public void SetNewFlag(bool flag) { this.newFlag_ = flag; }

    /// <summary>
    /// NEW表示をサーバーの値に戻す
    /// </summary>
    public void UpdateNewFlag() { this.newFlag_ = this.savedNewFlag_; }

    //----------------
    // 育成
    //----------------
    /// <summary>
    /// 素材にした時にベースに入る訓練経験値。ベースと同じ属性なら1.5倍。
    /// </summary>
    public int CalcTrainingExp(dmElementData.DivisionType baseDivision)
    {
        // Reads elem_ directly, so the character needs an element here.
        int exp = this.elem_.CalcTrainingExp(this.level_, this.exp_);
        if (this.elem_.division == baseDivision)
        {
            // Integer arithmetic truncates, e.g. 101 becomes 303 / 2 = 151.
            exp = exp * 3 / 2;
        }
        return exp;
    }

    public bool canLimitBreak
    {
        // Null-safe; the element decides from level, cap and maten stage.
        get { return this.elem_ != null && this.elem_.CanLimitBreak(this.level_, this.maxLevel_, this.maten_); }
    }

    /// <summary>
    /// 限界突破に使う種アイテムのNo
    /// </summary>
    int limitBreakSeedNo { get { return dmParams.CharacterNo2LimitBreakSeed + this.baseElementNo; } }

    /// <summary>
    /// 所持している限界突破の種 (持っていなければ0個)
    /// </summary>
    public dmItemSet limitBreakSeedItem
    {
        get
        {
            // A missing entry yields a new zero-count set that is not added to the player's items.
            dmItemSet set;
            if (!dmPlayer.Instance.items.TryGetValue(this.limitBreakSeedNo, out set))
            {
                set = new dmItemSet(this.limitBreakSeedNo, 0);
            }
            return set;
        }
    }

    public dmItemData limitBreakSeedSpec
    {
        get { return dmItemDataSet.Get().Find(this.limitBreakSeedNo); }
    }

    /// <summary>
    /// 魔転できるか: ダイモンで次の段階があり、最大レベルに達していて、MASOと素材が足りる
    /// </summary>
    public bool CanMaten(Dictionary<int, dmItemSet> items, int maso)
    {
        // Only daemons with maten data qualify, and the stage must be below dmParams.MaxMaten.
        if (this.elem_ == null || this.elem_.type != dmElementData.ElementType.Daemon) return false;
        if (this.elem_.daemon == null || this.elem_.daemon.maten == null) return false;
        if (this.maten_ >= dmParams.MaxMaten) return false;
        var matens = this.elem_.daemon.maten.matens;
        // The next stage must exist in the list, e.g. with 4 stages a character at maten 3 cannot
        // go on.
        if (this.maten_ + 1 >= matens.Count) return false;
        // The character must be at its level cap.
        if (this.level_ < this.maxLevel_) return false;

        var table = dmParams.MatenTable();
        if (table == null) return false;
        int cost;
        // The cost is read at index maten_ + 1 of the row for the base element's rarity, and an
        // index missing from the row fails.
        if (!TryCost(table.rarity(this.costRarity), this.maten_ + 1, out cost) || maso < cost) return false;

        // The items required are those listed for the next stage.
        return HasItems(items, matens[this.maten_ + 1].needs);
    }

    public bool CanActiveSkillPowerup(Dictionary<int, dmItemSet> items, int maso)
    {
        // A guest whose active skill was set aside cannot power it up.
        if (this.activeSkill_ == null) return false;
        return CanSkillLevelup(this.activeSkill_.level, dmCharaSkillLevelupDataSet.ActiveSkill(this.baseElementNo), items, maso);
    }

    public bool CanPassiveSkillPowerup(int index, Dictionary<int, dmItemSet> items, int maso)
    {
        // An out-of-range index returns false instead of throwing.
        if (index < 0 || index >= this.passiveSkills_.Count) return false;
        return CanSkillLevelup(this.passiveSkills_[index].level, dmCharaSkillLevelupDataSet.PassiveSkill(this.baseElementNo), items, maso);
    }

    /// <summary>
    /// どれか1つでもパッシブスキルを強化できるか
    /// </summary>
    public bool CanPassiveSkillPowerup(Dictionary<int, dmItemSet> items, int maso)
    {
        // Stops at the first passive skill that can be raised.
        for (int i = 0; i < this.passiveSkills_.Count; ++i)
        {
            if (CanPassiveSkillPowerup(i, items, maso)) return true;
        }
        return false;
    }

    public bool CanSkillPowerup(Dictionary<int, dmItemSet> items, int maso)
    {
        return CanActiveSkillPowerup(items, maso) || CanPassiveSkillPowerup(items, maso);
    }

    /// <summary>
    /// スキルを level から1上げられるか: MASOは覚醒テーブル、素材はスキルレベルアップ定義から
    /// </summary>
    bool CanSkillLevelup(int level, dmCharaSkillLevelupData levelupData, Dictionary<int, dmItemSet> items, int maso)
    {
        // A skill already at the maximum level can never be raised.
        if (level >= dmParams.MaxCharaSkillLevel) return false;
        var table = dmParams.CharaSkillTable();
        if (table == null) return false;
        int cost;
        // The cost is looked up by the target level, level + 1, in the row for costRarity.
        if (!TryCost(table.rarity(this.costRarity), level + 1, out cost) || maso < cost) return false;
        // Without level-up data only MASO is required.
        if (levelupData == null) return true;
        return HasItems(items, levelupData.level(level + 1));
    }

    /// <summary>
    /// 費用テーブルを引くレア度 (元のエレメントのレア度)
    /// </summary>
    int costRarity
    {
        get
        {
            // Costs follow the base element's rarity, so a stage-changed element pays the same as
            // its base. The element's own rarity is used when the base is missing.
            var baseElem = dmElementDataSet.Get().Find(this.baseElementNo);
            return baseElem != null ? baseElem.rarity : this.elem_.rarity;
        }
    }

    /// <summary>
    /// MASOテーブルの値。表に無い段階なら false。
    /// </summary>
    static bool TryCost(dmMasoTableData.MasoTable row, int index, out int cost)
    {
        // cost stays 0 whenever false is returned.
        cost = 0;
        if (row == null) return false;
        // The row indexer can throw for an index past its end or on missing data, and both of
        // these cases are reported as false.
        try
        {
            cost = row[index];
            return true;
        }
        catch (ArgumentOutOfRangeException)
        {
            return false;
        }
        catch (NullReferenceException)
        {
            return false;
        }
    }

    static bool HasItems(Dictionary<int, dmItemSet> items, List<dmItemSet> needs)
    {
        // A null requirement list means nothing is needed.
        if (needs == null) return true;
        foreach (var need in needs)
        {
            dmItemSet have;
            // Each need is checked by item number and count, e.g. needing 5 of an item while
            // holding 3 fails. A null items dictionary fails any need.
            if (items == null || !items.TryGetValue(need.no, out have) || have.number < need.number)
            {
                return false;
            }
        }
        return true;
    }

    //----------------
    // ボイス
    //----------------
    public dmVoiceData voicedata { get { return this.elem_ == null ? null : this.elem_.voices; } }

    /// <summary>
    /// The lookup is done by dmBundleManager with this character.
    /// </summary>
    public dmVoice voice { get { return dmBundleManager.Get().GetVoice(this); } }

    /// <summary>
    /// 場面のボイス台本。今の魔転段階で使えるボイスから1つ選ぶ。
    /// </summary>
    public dmVoiceScriptData voicescript(dmVoiceData.Type type)
    {
        var data = this.voicedata;
        // Returns null when the element has no voice data or voice id.
        if (data == null || data.voiceid == null) return null;
        // The random pick is limited to voices for this scene, element type and maten stage.
        var path = data.Random(type, this.elem_.type, this.maten_);
        return path == null ? null : path.voicescript;
    }

    /// <summary>
    /// 場面の number 番目(1から)のボイス台本
    /// </summary>
    public dmVoiceScriptData voicescript(dmVoiceData.Type type, int number)
    {
        var data = this.voicedata;
        if (data == null || data.voiceid == null) return null;
        // Builds the path straight from the number, without checking the maten stage.
        return new dmVoiceData.dmVoicePath(data.voiceid, type, number).voicescript;
    }

    //----------------
    // 絵柄 (魔転段階の絵)
    //----------------
    /// <summary>
    /// 魔転段階を絵柄の表にある範囲に収める
    /// </summary>
    int TextureMaten(int maten)
    {
        // Uses the stage table of realtimeEvolveBaseSpec's daemon when there is one. For example,
        // 3 stages and maten 5 give stage 2.
        var daemon = this.elem_.realtimeEvolveBaseSpec.daemon;
        if (daemon != null && daemon.maten != null && daemon.maten.matens.Count > 0)
        {
            return Mathf.Clamp(maten, 0, daemon.maten.matens.Count - 1);
        }
        // Without such a table, only negative values are raised to 0.
        return maten < 0 ? 0 : maten;
    }

    /// <summary>
    /// These paths use the current maten stage. The _with_maten variants below take a stage from
    /// the caller and clamp it the same way.
    /// </summary>
    public string icon_asset_path { get { return this.elem_.icon_asset_path(TextureMaten(this.maten_)); } }
    public string icon_bundle_path { get { return this.elem_.icon_bundle_path(TextureMaten(this.maten_)); } }
    public string card_asset_path { get { return this.elem_.card_asset_path(TextureMaten(this.maten_)); } }
    public string card_bundle_path { get { return this.elem_.card_bundle_path(TextureMaten(this.maten_)); } }
    public string deck_asset_path { get { return this.elem_.deck_asset_path(TextureMaten(this.maten_)); } }
    public string deck_bundle_path { get { return this.elem_.deck_bundle_path(TextureMaten(this.maten_)); } }
    public string graphic_asset_path(string face) { return this.elem_.graphic_asset_path(face, TextureMaten(this.maten_)); }
    public string graphic_bundle_path(string face) { return this.elem_.graphic_bundle_path(face, TextureMaten(this.maten_)); }
    public string card_asset_path_with_maten(int maten) { return this.elem_.card_asset_path(TextureMaten(maten)); }
    public string card_bundle_path_with_maten(int maten) { return this.elem_.card_bundle_path(TextureMaten(maten)); }
    public string illust_asset_path_with_maten(int maten) { return this.elem_.illust_asset_path(TextureMaten(maten)); }
    public string illust_bundle_path_with_maten(int maten) { return this.elem_.illust_bundle_path(TextureMaten(maten)); }

    public override string ToString()
    {
        // Goes through the name getter, so an override name is shown when set.
        return "dmCharacter:" + this.characterNo_ + ":" + this.elementNo_ + ":" + this.name;
    }

    //----------------
    // JSON
    //----------------
    public bool Parse(JSONObject json)
    {
        // Every failure returns through JsonTool.Log, and nothing has been changed at that point.
        if (json == null || !json.IsObject)
        {
            return JsonTool.Log("chara not object");
        }

        long characterNo = this.characterNo_;
        // characterNo is read even when updating an existing instance; the current value is only
        // the starting value.
        if (!json.GetField(ref characterNo, "characterNo")) return JsonTool.Log("characterNo");

        int elementNo = this.elementNo_;
        // elementNo may be omitted only when the instance already has an element.
        if (json.HasField("elementNo"))
        {
            if (!json.GetField(ref elementNo, "elementNo")) return JsonTool.Log("elementNo");
        }
        else if (this.elem_ == null)
        {
            return JsonTool.Log("not found: elementNo");
        }
        // An unknown element is rejected before anything changes, which also guarantees a non-null
        // elem_ after Setup.
        if (dmElementDataSet.Get().Find(elementNo) == null)
        {
            return JsonTool.Log("element not found:" + elementNo);
        }

        // Every local starts from the current value, so keys missing from the JSON keep what the
        // instance already has.
        int exp = this.exp_;
        int level = this.level_;
        int maxLevel = this.maxLevel_;
        int maten = this.maten_;
        int hpCoef = this.hpCoef_;
        int atkCoef = this.atkCoef_;
        bool lockFlag = this.lockFlag_;
        bool favFlag = this.favFlag_;
        // Starts from the saved server flag, not newFlag_, so a temporary display value is not
        // mistaken for server data.
        bool newFlag = this.savedNewFlag_;
        bool fixedParam = this.fixedParam_;
        string name = this.name_;
        DateTime welcomeDate = this.welcomeDate_;
        int activeLevel = this.activeSkill_ != null ? this.activeSkill_.level : 1;
        List<int> passiveLevels = new List<int>();
        foreach (var p in this.passiveSkills_)
        {
            passiveLevels.Add(p.level);
        }

        // A key that is present but of the wrong type fails the whole parse.
        if (json.HasField("exp") && !json.GetField(ref exp, "exp")) return JsonTool.Log("exp");
        if (json.HasField("level") && !json.GetField(ref level, "level")) return JsonTool.Log("level");
        if (json.HasField("maxLevel") && !json.GetField(ref maxLevel, "maxLevel")) return JsonTool.Log("maxLevel");
        if (json.HasField("maten") && !json.GetField(ref maten, "maten")) return JsonTool.Log("maten");
        if (json.HasField("hpCoef") && !json.GetField(ref hpCoef, "hpCoef")) return JsonTool.Log("hpCoef");
        if (json.HasField("atkCoef") && !json.GetField(ref atkCoef, "atkCoef")) return JsonTool.Log("atkCoef");
        if (json.HasField("lock") && !json.GetField(ref lockFlag, "lock")) return JsonTool.Log("lock");
        if (json.HasField("fav") && !json.GetField(ref favFlag, "fav")) return JsonTool.Log("fav");
        if (json.HasField("new") && !json.GetField(ref newFlag, "new")) return JsonTool.Log("new");
        if (json.HasField("fixedParam") && !json.GetField(ref fixedParam, "fixedParam")) return JsonTool.Log("fixedParam");
        if (json.HasField("name"))
        {
            if (!json.GetField(ref name, "name")) return JsonTool.Log("name");
            // An empty name becomes null so the element's name is shown.
            if (string.IsNullOrEmpty(name)) name = null;
        }
        if (json.HasField("welcomeDate"))
        {
            // welcomeDate must be a string that TimeFormatter.TryParse accepts.
            if (!json["welcomeDate"].IsString) return JsonTool.Log("welcomeDate");
            if (!TimeFormatter.TryParse(json["welcomeDate"].str, out welcomeDate)) return JsonTool.Log("welcomeDate");
        }
        if (json.HasField("activeSkill") && !json.GetField(ref activeLevel, "activeSkill")) return JsonTool.Log("activeSkill");
        if (json.HasField("passiveSkill"))
        {
            // A present passiveSkill key replaces the old levels; a JSON null leaves the list
            // empty, so every passive skill gets level 1.
            passiveLevels = new List<int>();
            if (!json["passiveSkill"].IsNull && !JsonTool.ParseList(json["passiveSkill"], ref passiveLevels)) return JsonTool.Log("passiveSkill");
        }

        // 全項目を読めてから反映する
        // 最大レベルが無ければ、既存の個体は今の値、新しい個体は既定値
        bool hasLevel = json.HasField("level");
        // elem_ is still the old element here. A new instance without maxLevel passes 0 so Setup
        // uses the default cap, while an existing one keeps its current cap.
        if (!json.HasField("maxLevel") && this.elem_ == null)
        {
            maxLevel = 0;
        }
        // Setup does not touch name_ or welcomeDate_, and its skill rebuild uses the old levels,
        // hence the assignments that follow.
        Setup(characterNo, elementNo, exp, level, maxLevel, hpCoef, atkCoef, maten, favFlag, lockFlag, newFlag, fixedParam);
        // Applies only when exp arrived without level.
        if (!hasLevel && json.HasField("exp"))
        {
            // レベルが無ければ経験値テーブルから求める (最大レベルまで)
            var table = dmParams.CharaExpTable(this.elem_.type);
            if (table != null)
            {
                // The level is capped at maxLevel, e.g. a table level of 42 with maxLevel 40 gives
                // 40.
                this.level_ = Mathf.Min(table.FindLevel(this.exp_), this.maxLevel_);
            }
        }
        this.name_ = name;
        this.welcomeDate_ = welcomeDate;
        // Rebuilds the skills with the parsed levels, which also clears any active skill set aside
        // for a guest.
        SetupSkillLevel(activeLevel, passiveLevels);
        return true;
    }

    public void Write(JsonTool.Writer writer)
    {
        writer.BeginObject();
        writer.Write("characterNo", this.characterNo_);
        writer.Write("elementNo", this.elementNo_);
        writer.Write("exp", this.exp_);
        writer.Write("level", this.level_);
        writer.Write("maxLevel", this.maxLevel_);
        writer.Write("maten", this.maten_);
        writer.Write("hpCoef", this.hpCoef_);
        writer.Write("atkCoef", this.atkCoef_);
        // A set-aside guest skill still has its level written, and a character with no active
        // skill writes 0, which Parse later clamps to 1.
        var active = this.activeSkill_ != null ? this.activeSkill_ : this.removedActiveSkill_;
        writer.Write("activeSkill", active != null ? active.level : 0);
        var passiveLevels = new List<int>();
        foreach (var p in this.passiveSkills_)
        {
            passiveLevels.Add(p.level);
        }
        writer.Write("passiveSkill", passiveLevels);
        writer.Write("lock", this.lockFlag_);
        writer.Write("fav", this.favFlag_);
        // The server flag is written, so a temporary NEW display is not saved.
        writer.Write("new", this.savedNewFlag_);
        // The default DateTime means the date was never set, so the key is left out.
        if (this.welcomeDate_ != default(DateTime))
        {
            writer.Write("welcomeDate", TimeFormatter.QueryDateTime(this.welcomeDate_));
        }
        if (this.name_ != null)
        {
            writer.Write("name", this.name_);
        }
        // fixedParam is written only when true. Parsing onto an existing instance without the key
        // keeps its current setting.
        if (this.fixedParam_)
        {
            writer.Write("fixedParam", this.fixedParam_);
        }
        writer.EndObject();
    }
}
