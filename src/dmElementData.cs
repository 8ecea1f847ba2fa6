/*
 * Holds the definition data of one game element (daemon, magic circle, monster, gimmick, gate,
 * enemy or obstacle), reads it from a JSON object and writes it back. Parse checks the required
 * keys first, then fills each field and applies defaults for missing optional keys. It derives
 * prefab and bundle names from the id, sorts target-priority strings into three buckets and
 * attaches the extension data for the element's type. Its last step pushes the division into the
 * skills and attack data. Write emits the reverse and leaves out values equal to Parse's defaults,
 * so a written object parses back the same. Cached getters and the asset-path helpers resolve the
 * real-time evolution base element through the dmElementDataSet singleton.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// ダイモン、モンスター、魔法陣、ギミック固有の定義データ
/// </summary>
public class dmElementData : JsonTool.IJsonConvetable
{
    /// <summary>
    /// Number and id of one fixed element, kept as a pair so either key can be matched against it.
    /// </summary>
    public const int ANRI_ELEMENT_NO = 0;
    public const string ANRI_ELEMENT_ID = "D0000_Anri";

    /// <summary>
    /// 汎用情報ここから
    /// </summary>
    public int no;
    /// <summary>
    /// Optional: Parse sets it to null when the JSON has no "id" key, and then prefab and bundle
    /// get no fallback name from it.
    /// </summary>
    public string id;
    /// <summary>
    /// Decides which extension object (gimmick, circle or daemon) Parse requires. It also feeds the
    /// level coefficient lookup, the limit-level formula and whether asset names carry a maten
    /// suffix.
    /// </summary>
    public ElementType type;
    public string name = string.Empty;
    /// <summary>
    /// When the key is missing or empty, Parse sets this to the lower-cased prefab name, or null
    /// when there is no prefab.
    /// </summary>
    public string bundle; //アセットバンドル名
    /// <summary>
    /// When the key is missing or empty, Parse copies the id here.
    /// </summary>
    public string prefab; //プレハブ名
    /// <summary>
    /// Feeds both the growth coefficient in CalcMaxHp and CalcAtk and, through baseRarity, the
    /// limit-break threshold.
    /// </summary>
    public int rarity; //レア度
    public Style style; //見た目の優先（オブジェクトorオブジェクト待機）            
    public DivisionType division; //属性
    public string explain = string.Empty; //説明
    /// <summary>
    /// Parse clears and refills this set in place. It removes the boost-material entry and turns it
    /// into the isBoostMaterial flag.
    /// </summary>
    public HashSet<string> personalities = new HashSet<string>(); //PT編成の際に役立つ特性
    /// <summary>
    /// When the JSON has neither "tag" nor "tags", Parse points this at the personalities set
    /// itself, so a change to one then shows in the other. Otherwise it holds a copy of
    /// personalities plus the listed tags.
    /// </summary>
    public HashSet<string> tags = new HashSet<string>(); //タグ
    public int levelupPattern; //レベル上昇パターン
    /// <summary>
    /// Required key. Parse fails when it is missing or cannot be read as a vector.
    /// </summary>
    public Vector3 damageEffectPos = Vector3.zero; //ダメージ表示を出す位置
    /// <summary>
    /// The setter goes through SetChipSize so that chipMax is recomputed whenever the size changes.
    /// </summary>
    public dmChipPos chipSize //チップサイズ
    {
        set
        {
            SetChipSize(value);
        }
        get
        {
            return this.chipSize_;
        }
    }
    /// <summary>
    /// Read-only; it is the larger of the two chip dimensions. For example, a 2×3 size gives 3.
    /// </summary>
    public int chipMax
    {
        get
        {
            return this.chipMax_;
        }
    }
    /// <summary>
    /// Parse accepts only a JSON bool here and defaults to false when the key is absent.
    /// </summary>
    public bool canStack = false;
    /// <summary>
    /// For a Gimmick with no affect data, false makes Parse mark it as neither an attack nor a buff
    /// target.
    /// </summary>
    public bool canBroken = true; //障害物が壊れるかどうか
    /// <summary>
    /// Must be a number when present; defaults to 0.
    /// </summary>
    public int summonCost = 0; //召喚コスト
    /// <summary>
    /// Growth runs from the initial value toward the maximum value, shaped by the curve number;
    /// CalcMaxHp and CalcAtk combine these three fields.
    /// </summary>
    public int initialHp; //初期HP
    public int growCurveHp; //HPの成長曲線
    public float growMaximumHp; //成長具合目一杯のHP
    public int initialAtk; //初期ATK
    public int growCurveAtk; //ATKの成長曲線
    public float growMaximumAtk; //成長具合目一杯のATK
    /// <summary>
    /// Parse clears and refills this list instance. Each entry later receives the element's
    /// division through ResolveDivision.
    /// </summary>
    public List<dmPassiveSkillData> passiveSkills = new List<dmPassiveSkillData>(); //パッシブスキル
    /// <summary>
    /// Null when the key is absent or holds JSON null; Write then omits it.
    /// </summary>
    public dmActiveSkillData activeSkill; //アクティブスキル
    /// <summary>
    /// Parse fills the existing instance in place, or replaces it with a fresh one when the key is
    /// missing or null. Enemies always get the Transporter move tag added.
    /// </summary>
    public dmMoveAttr move = new dmMoveAttr(); //移動
    public dmAffectAttrData affect = new dmAffectAttrData(); //影響属性
    /// <summary>
    /// A JSON bool true stores this element's own no, false stores 0, and a number is taken as is.
    /// Only values above 0 mark the element as shown in the encyclopedia.
    /// </summary>
    public int dictionary; //図鑑のNo（需要がある場合 > 0）
    /// <summary>
    /// Built by dmVoiceData.ParseVoiceData from the whole element object, not from a single key.
    /// </summary>
    public dmVoiceData voices;
    /// <summary>
    /// Parse stores null instead of an empty string, so null is the only "no value" state.
    /// </summary>
    public string cv; //声優
    /// <summary>
    /// Each entry has its literal backslash-n sequences turned into real line breaks. Null means no
    /// flavor text.
    /// </summary>
    public List<string> flavorText; //フレーバーテキスト
    /// <summary>
    /// When the key is absent, this is true only if both bundle and prefab are non-null. An
    /// explicit false clears both names.
    /// </summary>
    public bool hasModel = true; //モデルを持つかどうか
    /// <summary>
    /// 汎用情報ここまで
    /// </summary>

    /// <summary>
    /// 味方・敵専用情報ここから
    /// </summary>

    public float detectRange; //探知範囲
    /// <summary>
    /// Set when the long-range priority string appears among the firstTarget entries.
    /// isContainFirstTarget then matches any target whose attack is long range.
    /// </summary>
    public bool firstTargetLongRange; //ターゲット優先度：遠距離
    /// <summary>
    /// Parse resets this to null and allocates a set only when the first plain tag entry appears,
    /// so null means there are no tag priorities.
    /// </summary>
    public HashSet<string> firstTarget = new HashSet<string>(); //ターゲット優先度：通常ターゲットより優先
    /// <summary>
    /// Parse handles this like firstTarget: null unless at least one entry names a division
    /// recognised by dmDivisionData.TryString2Division.
    /// </summary>
    public HashSet<DivisionType> firstTargetDivision = new HashSet<DivisionType>(); //ターゲット優先度：属性
    public dmAttackData attackData = new dmAttackData(); //攻撃強度（主に敵）
    /// <summary>
    /// Nullable: null when the key is absent, not a string, or empty. This is distinct from the
    /// Void division.
    /// </summary>
    public DivisionType? holding; //保持している属性（敵専用）
    public AI ai; //AI種別
    /// <summary>
    /// Required by Parse. The thresholds in IQ2Intelligent turn it into the coarse intelligent
    /// level.
    /// </summary>
    public float iq = 1.0f; //知能レベル
    /// <summary>
    /// Derived from iq unless the JSON gives an explicit "intelligent" value. Write emits it only
    /// when it differs from the derived level.
    /// </summary>
    public Intelligent intelligent; //知能レベル
    /// <summary>
    /// 味方・敵専用情報ここまで
    /// </summary>

    /// <summary>
    /// ダイモン専用情報ここから
    /// </summary>
    public dmRealtimeEvolveData realtimeEvolve = new dmRealtimeEvolveData();
    /// <summary>
    /// Parse clears this list. It accepts a single object or number as one item set, or an array of
    /// them.
    /// </summary>
    public List<dmItemSet> inventory = new List<dmItemSet>();
    /// <summary>
    /// ダイモン専用情報ここまで
    /// </summary>

    public dmExtendGimmickData gimmick;
    /// <summary>
    /// After Parse, at most one of gimmick, circle and daemon is set, the one matching type.
    /// Monster, Gate, Enemy and Obstacle elements leave all three null.
    /// </summary>
    public dmExtendCircleData circle;
    public dmExtendDaemonData daemon;

    /// <summary>
    /// Defaults to false. Write emits it only when true.
    /// </summary>
    public bool alreadyAcquireFlag;

    /// <summary>
    /// Returns the Japanese display label for a type. The alias members (Main, Character, Normal,
    /// Player) equal Daemon, so they take the Daemon case, and any value outside the enum gets the
    /// unknown label.
    /// </summary>
    public static string ElemTypeToJapanease(ElementType type)
    {
        switch (type)
        {
            case ElementType.Daemon:
                {
                    return "魔人";
                }
            case ElementType.Circle:
                {
                    return "魔法陣";
                }
            case ElementType.Enemy:
                {
                    return "敵";
                }
            case ElementType.Gate:
                {
                    return "魔王の扉";
                }
            case ElementType.Gimmick:
                {
                    return "ギミック";
                }
            case ElementType.Monster:
                {
                    return "モンスター";
                }
            case ElementType.Obstacle:
                {
                    return "障害物";
                }
        }
        return "不明";
    }

    /// <summary>
    /// Thresholds are checked from the top. For example, 0.7 gives Hight, 0.5 gives Normal, and
    /// 0.39 or any negative value gives Low.
    /// </summary>
    public static Intelligent IQ2Intelligent(float iq)
    {
        if (iq >= 0.7f)
        {
            return Intelligent.Hight;
        }
        if (iq >= 0.4f)
        {
            return Intelligent.Normal;
        }
        return Intelligent.Low;
    }

    /// <summary>
    /// Defaults to 1×1. Parse may fill this instance directly from a chip-size object and then
    /// re-run SetChipSize to refresh chipMax_.
    /// </summary>
    dmChipPos chipSize_ = new dmChipPos(1, 1);
    /// <summary>
    /// Kept in step with chipSize_ by SetChipSize; the default 1 matches the 1×1 default size.
    /// </summary>
    int chipMax_ = 1;

    public bool isDisplayEncyclopedia
    {
        get { return this.dictionary > 0; }
    }

    public bool isEnemy
    {
        get { return this.type == ElementType.Enemy; }
    }

    /// <summary>
    /// Covers every type except Enemy and Obstacle, so gimmicks, gates and circles also count as
    /// friends.
    /// </summary>
    public bool isFriend
    {
        get { return this.type != ElementType.Enemy && this.type != dmElementData.ElementType.Obstacle; }
    }

    /// <summary>
    /// -1 means not yet computed. A negative sentinel is needed because 0 is a valid rarity to
    /// cache.
    /// </summary>
    int baseRarity_ = -1;
    public bool isBoostMaterial
    {
        get { return this.boostmaterial_; }
    }
    /// <summary>
    /// Set either by the "isBoostMaterial" key or by the boost-material personality entry, which
    /// Parse removes from the set.
    /// </summary>
    bool boostmaterial_;
    /// <summary>
    /// Parse sets this to another element or to this one. Null only before parsing, and then the
    /// getter does a lazy lookup.
    /// </summary>
    dmElementData realtimeEvolveBaseSpec_;
    /// <summary>
    /// Shared by Parse, Write and Dump, so the long-range priority survives a write and parse round
    /// trip as this exact string.
    /// </summary>
    const string FIRST_TARGET_LONGRANGE_STRING = "攻撃範囲";

    /// <summary>
    /// Resolves the element this one evolves from in real time. If the dataset's lazy map has an
    /// entry for this no, that element is used; with no map or no entry, the element is its own
    /// base. If Find returns null, the cache stays empty and the lookup repeats on the next call.
    /// </summary>
    public dmElementData realtimeEvolveBaseSpec
    {
        get
        {
            if (this.realtimeEvolveBaseSpec_ == null)
            {
                int baseNo = 0;
                LazyElemData lazy = dmElementDataSet.Get().lazyData();
                if (lazy != null && lazy.elem2RealtimeBase.TryGetValue(this.no, out baseNo))
                {
                    this.realtimeEvolveBaseSpec_ = dmElementDataSet.Get().Find(baseNo);
                }
                else
                {
                    this.realtimeEvolveBaseSpec_ = this;
                }
            }
            return this.realtimeEvolveBaseSpec_;
        }
    }
    /// <summary>
    /// 0 means not yet cached, so an element whose resolved base number is 0 recomputes it on every
    /// call, with the same result.
    /// </summary>
    int baseElementNo_;
    /// <summary>
    /// Follows the real-time evolution base. For a daemon base with maten data, it takes the
    /// maten's base element number; otherwise it takes the base's own no. The Daemon branch reads
    /// daemon without a null check, and Parse guarantees daemon is set for that type.
    /// </summary>
    public int baseElementNo
    {
        get
        {
            if ( this.baseElementNo_ != 0 )
            {
                return this.baseElementNo_;
            }
            var r = realtimeEvolveBaseSpec;
            if ( r.type == ElementType.Daemon && r.daemon.maten != null )
            {
                this.baseElementNo_ = r.daemon.maten.baseElementNo;
                return this.baseElementNo_;
            }
            this.baseElementNo_ = r.no;
            return this.baseElementNo_;
        }
    }

    /// <summary>
    /// Starts from this element's own rarity. For a daemon with maten data whose base spec exists,
    /// it uses the base spec's rarity instead, and the result is cached.
    /// </summary>
    public int baseRarity
    {
        get
        {
            if ( this.baseRarity_ >= 0 )
            {
                return this.baseRarity_;
            }
            this.baseRarity_ = this.rarity;
            if ( this.type == ElementType.Daemon && this.daemon != null && this.daemon.maten != null )
            {
                var spec = this.daemon.maten.baseElementSpec;
                if ( spec != null )
                {
                    this.baseRarity_ = spec.rarity;
                }
            }
            return this.baseRarity_;
        }
    }

    /// <summary>
    /// Interpolates with a coefficient from dmLevelupParamData for this type, curve, rarity and
    /// level, then floors. For example, initialHp 100, growMaximumHp 500 and coef 0.5 give 100 +
    /// 400 × 0.5 = 300.
    /// </summary>
    public int CalcMaxHp(int level)
    {
        float coef = dmLevelupParamData.GetCoef(this.type, this.growCurveHp, this.rarity, level);
        return Mathf.FloorToInt(this.initialHp + (this.growMaximumHp - this.initialHp) * coef);
    }

    /// <summary>
    /// Same interpolation as CalcMaxHp using the attack fields. For example, initialAtk 20,
    /// growMaximumAtk 80 and coef 0.25 give floor(20 + 15) = 35.
    /// </summary>
    public int CalcAtk(int level)
    {
        float coef = dmLevelupParamData.GetCoef(this.type, this.growCurveAtk, this.rarity, level);
        return Mathf.FloorToInt(this.initialAtk + (this.growMaximumAtk - this.initialAtk) * coef);
    }

    /// <summary>
    /// デバッグ用
    /// </summary>
    public string Dump()
    {
        // Returns the full multi-line dump with no indent prefix.
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        Dump(sb, string.Empty);
        return sb.ToString();
    }

    /// <summary>
    /// Writes one "name:value" line per field, each prefixed by tab. Nested objects get tab plus
    /// two spaces so their lines sit one step deeper.
    /// </summary>
    public void Dump( StringBuilder sb, string tab = "" )
    {
        sb.Append(tab); sb.Append("dmElementData:"); sb.Append(no); sb.Append("\n");
        if ( id != null )
        {
            sb.Append(tab); sb.Append("  elementId:"); sb.Append(id); sb.Append("\n");
        }
        sb.Append(tab); sb.Append("  elementType:"); sb.Append(type.ToString()); sb.Append("\n");
        sb.Append(tab); sb.Append("  elementName:"); sb.Append(name); sb.Append("\n");
        sb.Append(tab); sb.Append("  bundle:"); sb.Append(this.bundle); sb.Append("\n");
        sb.Append(tab); sb.Append("  prefab:"); sb.Append(this.prefab); sb.Append("\n");
        sb.Append(tab); sb.Append("  style:"); sb.Append(this.style.ToString()); sb.Append("\n");
        sb.Append(tab); sb.Append("  rarity:"); sb.Append(this.rarity); sb.Append("\n");
        sb.Append(tab); sb.Append("  division:"); sb.Append(this.division.ToString()); sb.Append("\n");
        sb.Append(tab); sb.Append("  explain:"); sb.Append(this.explain == null ? "[NULL]" : this.explain); sb.Append("\n");
        // Prints [NULL] for an absent holding, so it stays distinct from the Void division.
        sb.Append(tab); sb.Append("  holding:"); sb.Append( ( this.holding == null ) ? "[NULL]" : ( (DivisionType)this.holding ).ToString() ); sb.Append("\n");
        sb.Append(tab); sb.Append("  personalities:");
        // Prints the entries comma-separated, "none" for an empty set, and [NULL] when the set
        // itself is null.
        if ( this.personalities != null )
        {
            if (this.personalities.Count > 0)
            {
                bool isFirst = true;
                foreach ( string p in this.personalities )
                {
                    if ( isFirst )
                        isFirst = false;
                    else
                        sb.Append( ',' );
                    sb.Append( p );
                }
            }
            else
            {
                sb.Append("none");
            }
            sb.Append("\n");
        }
        else
        {
            sb.Append("[NULL]\n");
        }

        sb.Append(tab); sb.Append("  levelupPattern:"); sb.Append(this.levelupPattern); sb.Append("\n");
        sb.Append(tab); sb.Append("  damageEffectPos:"); sb.Append(this.damageEffectPos.ToString()); sb.Append("\n");

        // Read through the property so the dump shows the same value callers see.
        var size = this.chipSize;
        sb.Append(tab); sb.Append("  chipSize:"); sb.Append(size.ToString()); sb.Append("\n");
        sb.Append(tab); sb.Append("  canStack:"); sb.Append(this.canStack); sb.Append("\n");
        sb.Append(tab); sb.Append("  canBroken:"); sb.Append(this.canBroken); sb.Append("\n");
        sb.Append(tab); sb.Append("  initialHp:"); sb.Append(this.initialHp); sb.Append("\n");
        sb.Append(tab); sb.Append("  growCurveHp:"); sb.Append(this.growCurveHp); sb.Append("\n");
        sb.Append(tab); sb.Append("  growMaximumHp:"); sb.Append(this.growMaximumHp); sb.Append("\n");
        sb.Append(tab); sb.Append("  initialAtk:"); sb.Append(this.initialAtk); sb.Append("\n");
        sb.Append(tab); sb.Append("  growCurveAtk:"); sb.Append(this.growCurveAtk); sb.Append("\n");
        sb.Append(tab); sb.Append("  growMaximumAtk:"); sb.Append(this.growMaximumAtk); sb.Append("\n");

        sb.Append(tab); sb.Append("  AffectAttr:");
        // Walks every AffectAttr value from 0 up to the Max sentinel and prints each set flag
        // followed by a comma.
        for (var i = (dmElementData.AffectAttr)0; i < dmElementData.AffectAttr.Max; ++i)
        {
            if (this.affect.GetAffectTargetFlag(i))
            {
                sb.Append(i.ToString() + ",");
            }
        }
        sb.Append("\n");

        if (this.attackData != null)
        {
            this.attackData.Dump( sb, tab + "  " );
        }
        else
        {
            sb.Append(tab); sb.Append("  dmAttackData is [NULL]\n");
        }
        if (this.activeSkill != null)
        {
            this.activeSkill.Dump(sb, tab + "  ");
        }
        else
        {
            sb.Append(tab); sb.Append("  dmActiveSkill is [NULL]\n");
        }

        if (this.passiveSkills != null)
        {
            for (int i = 0; i < this.passiveSkills.Count; ++i)
            {
                if (this.passiveSkills[i] != null)
                {
                    this.passiveSkills[i].Dump(sb, tab+"  ");
                }
                else
                {
                    sb.Append(tab); sb.Append("  dmPassiveSkillData is [NULL]\n");
                }
            }
            if (this.passiveSkills.Count == 0)
            {
                sb.Append(tab); sb.Append("  dmPassiveSkillData is EMPTY\n");
            }
        }
        else
        {
            sb.Append("dmPassiveSkillData List is [NULL]\n");
        }

        sb.Append(tab); sb.Append("  move:"); sb.Append(this.move.ToString()); sb.Append("\n");

        sb.Append(tab); this.affect.Dump(sb, tab + "  ");

        sb.Append(tab); sb.Append("  detectRange:"); sb.Append(detectRange.ToString()); sb.Append("\n");
        sb.Append(tab); sb.Append("  firstTarget:");
        // Prints tags, then divisions, then the long-range string as one comma list. This matches
        // the single array Write produces and Parse splits back apart.
        if (this.firstTarget != null || this.firstTargetDivision != null || this.firstTargetLongRange )
        {
            bool isFirst = true;
            if ( this.firstTarget != null )
            {
                foreach (var t in this.firstTarget)
                {
                    if (isFirst)
                        isFirst = false;
                    else
                        sb.Append(',');
                    sb.Append(t);
                }
            }
            if ( this.firstTargetDivision != null )
            {
                foreach ( var d in this.firstTargetDivision )
                {
                    if ( isFirst )
                        isFirst = false;
                    else
                        sb.Append(',');
                    sb.Append(d.ToString());
                }
            }
            if ( this.firstTargetLongRange )
            {
                if ( isFirst)
                    isFirst = false;
                else
                    sb.Append(',');
                sb.Append(FIRST_TARGET_LONGRANGE_STRING);
            }
        }
        else
        {
            sb.Append("none");
        }
        sb.Append("\n");

        sb.Append(tab); sb.Append("  ai:"); sb.Append(this.ai.ToString()); sb.Append("\n");
        sb.Append(tab); sb.Append("  iq:"); sb.Append(this.iq); sb.Append("\n");
        sb.Append(tab); sb.Append("  intelligent:"); sb.Append(this.intelligent.ToString()); sb.Append("\n");

        sb.Append(tab); sb.Append("  dictionary:"); sb.Append(this.dictionary); sb.Append("\n");

        if ( this.voices != null )
        {
            this.voices.Dump(sb, tab);
        }

        if ( this.realtimeEvolve != null )
        {
            this.realtimeEvolve.Dump(sb, tab+"  ");
        }
        else
        {
            sb.Append(tab); sb.Append("realtimeEvolve:[NULL]\n");
        }

        // Lists each item set on its own indented line, or reports EMPTY or [NULL].
        sb.Append("  inventory:");
        if ( this.inventory != null )
        {
            if ( this.inventory.Count > 0 )
            {
                sb.Append("\n");
                foreach ( var inven in this.inventory )
                {
                    sb.Append("    "); sb.Append(inven.ToString()); sb.Append("\n");
                }
            }
            else
            {
                sb.Append(" is EMPTY\n");
            }
        }
        else
        {
            sb.Append("[NULL]\n");
        }

        if (this.circle != null)
        {
            this.circle.Dump(sb, tab + "  ");
        }
        if (this.daemon != null)
        {
            this.daemon.Dump(sb, tab + "  ");
        }

        if (this.gimmick != null)
        {
            this.gimmick.Dump(sb, tab + "  ");
        }
    }

    /// <summary>
    /// Short form such as "dmElementData:12:name", for logs.
    /// </summary>
    public override string ToString()
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        sb.Append("dmElementData:");
        sb.Append(this.no);
        sb.Append(":");
        sb.Append(this.name);
        return sb.ToString();
    }

    /// <summary>
    /// Returns false at the first bad or missing value, logging the field name through
    /// JsonTool.Log; fields handled before that point keep their new values. Step order matters: id
    /// before prefab, prefab before bundle, personalities before tags, type before the extension
    /// switch, bundle and prefab before hasModel, and every skill before the final ResolveDivision.
    /// </summary>
    public bool Parse(JSONObject json)
    {
        // All twelve required keys are checked up front, before any field is assigned.
        if ( !json.IsObject )
        {
            return JsonTool.Log("elemdata not object", false);
        }
        if ( !json.HasField("no") )
        {
            return JsonTool.Log("no", false);
        }
        if ( !json.HasField("type") )
        {
            return JsonTool.Log("type", false);
        }
        if (!json.HasField("name"))
        {
            return JsonTool.Log("name", false);
        }
        if (!json.HasField("rarity"))
        {
            return JsonTool.Log("rarity", false);
        }
        if (!json.HasField("division") )
        {
            return JsonTool.Log("division", false);
        }
        if (!json.HasField("explain"))
        {
            return JsonTool.Log("explain", false);
        }
        if (!json.HasField("damageEffectPos"))
        {
            return JsonTool.Log("damageEffectPos", false);
        }
        if (!json.HasField("initialHp"))
        {
            return JsonTool.Log("initialHp", false);
        }
        if (!json.HasField("initialAtk"))
        {
            return JsonTool.Log("initialAtk", false);
        }
        if (!json.HasField("ai"))
        {
            return JsonTool.Log("ai", false);
        }
        if ( !json.HasField("iq") )
        {
            return JsonTool.Log("iq", false);
        }

        if ( !json.GetField(ref no, "no") )
        {
            return JsonTool.Log("no", false);
        }

        // The type is read early because later steps branch on it: the extension switch, the
        // gimmick affect default, the enemy move tag and the asset naming.
        if ( ! JsonTool.TryParse<ElementType>(json["type"], ref this.type) )
        {
            return JsonTool.Log( "type:" + json.ToString(), false );
        }

        if (!json.GetField(ref name, "name"))
        {
            return JsonTool.Log("name", false);
        }
        if ( !json.GetField(ref rarity, "rarity") )
        {
            return JsonTool.Log("rarity", false);
        }

        // With no "id" key, the id is null, and the prefab fallbacks below then have nothing to
        // copy.
        if ( json.HasField("id") )
        {
            if ( !json.GetField( ref this.id, "id" ) )
            {
                return JsonTool.Log("id", false);
            }
        }
        else
        {
            this.id = null;
        }

        // Defaults to Object when the key is absent.
        if (json.HasField("style"))
        {
            if (!JsonTool.TryParse<Style>(json["style"], ref this.style))
            {
                return JsonTool.Log("style", false);
            }
        }
        else
        {
            this.style = Style.Object;
        }

        // Falls back to the id. For example, id "X" with an empty or unreadable prefab gives
        // prefab "X". With no id, the prefab can stay empty or null.
        if (json.HasField("prefab"))
        {
            if ( !json.GetField( ref prefab, "prefab" ) )
            {
                this.prefab = null;
            }
            if ( string.IsNullOrEmpty( this.prefab ) && this.id != null )
            {
                this.prefab = this.id;
            }
        }
        else if ( this.id != null )
        {
            this.prefab = this.id;
        }
        else
        {
            this.prefab = null;
        }

        // For example, no 42 with "dictionary": true stores 42, false stores 0, and 7 stores 7.
        // Any other JSON kind fails the parse.
        if ( json.HasField("dictionary") )
        {
            JSONObject dic = json["dictionary"];
            if ( dic.IsBool )
            {
                this.dictionary = dic.b ? this.no : 0;
            }
            else if ( dic.IsNumber )
            {
                this.dictionary = (int)dic.i;
            }
            else
            {
                return JsonTool.Log("dictionary", false);
            }
        }
        else
        {
            this.dictionary = 0;
        }

        if ( !JsonTool.TryParse<DivisionType>(json["division"], ref this.division) )
        {
            return JsonTool.Log("division:" + json.ToString(), false);
        }

        // Falls back to the lower-cased prefab. For example, prefab "D0000_Anri" gives bundle
        // "d0000_anri".
        if (json.HasField("bundle"))
        {
            if (!json.GetField(ref bundle, "bundle"))
            {
                this.bundle = null;
            }
            if (string.IsNullOrEmpty(this.bundle))
            {
                this.bundle = this.prefab == null ? null : this.prefab.ToLower();
            }
        }
        else
        {
            this.bundle = this.prefab == null ? null : this.prefab.ToLower();
        }

        // Must be a string. Literal backslash-n pairs in the text become real line breaks.
        if (!json["explain"].IsString)
        {
            return JsonTool.Log("explain:" + json.ToString(), false);
        }
        this.explain = json["explain"].str.Replace( "\\n", "\n" );

        // Reset first so that a re-parse without the key does not keep an earlier true.
        this.boostmaterial_ = false;
        if ( json.HasField("isBoostMaterial") )
        {
            if ( !json.GetField( ref this.boostmaterial_, "isBoostMaterial" ) )
            {
                return JsonTool.Log("boostmaterial:" + json.ToString(), false);
            }
        }

        // Accepts one string or an array of strings. A non-string array item fails the parse, and
        // a value of any other kind is ignored, leaving the set empty.
        this.personalities.Clear();
        if( json.HasField("personalities"))
        {
            var personalities_j = json["personalities"];
            if (personalities_j.IsString)
            {
                this.personalities.Add(personalities_j.str);
            }
            else if (personalities_j.IsArray)
            {
                foreach (var jelem in personalities_j.list)
                {
                    if ( !jelem.IsString )
                    {
                        return JsonTool.Log("personalities", false);
                    }
                    this.personalities.Add(jelem.str);
                }
            }
        }
        // The boost-material personality is turned into the flag and dropped from the set. Write
        // emits only the flag, so the entry does not come back on the next parse.
        if ( this.personalities.Contains( "強化用素材" ) )
        {
            this.personalities.Remove( "強化用素材" );
            this.boostmaterial_ = true;
        }

        // "tag" wins over "tags" when both are present.
        JSONObject tags_j = null;
        if ( json.HasField("tag" ) )
        {
            tags_j = json["tag"];
        }
        else if ( json.HasField( "tags" ) )
        {
            tags_j = json["tags"];
        }
        if ( tags_j != null && ! tags_j.IsNull )
        {
            // tags starts as a copy of personalities, so personalities are always included in
            // tags, then the listed tags are added.
            this.tags = new HashSet<string>(this.personalities);
            if ( tags_j.IsString )
            {
                this.tags.Add( tags_j.str );
            }
            else if ( tags_j.IsArray )
            {
                foreach ( var jelem in tags_j.list )
                {
                    if ( !jelem.IsString )
                    {
                        return JsonTool.Log("tags: " + tags_j.ToString(), false);
                    }
                    this.tags.Add( jelem.str );
                }
            }
            else
            {
                return JsonTool.Log("tags:" + tags_j.ToString(), false);
            }
        }
        else
        {
            this.tags = this.personalities;
        }

        // Must be a number when present; otherwise 0.
        this.levelupPattern = 0;
        if ( json.HasField("levelupPattern") )
        {
            if ( !json["levelupPattern"].IsNumber )
            {
                return JsonTool.Log("levelupPattern", false);
            }
            this.levelupPattern = (int)json["levelupPattern"].i;
        }
        else
        {
            this.levelupPattern = 0;
        }

        if ( !JsonTool.TryParse( json["damageEffectPos"], ref this.damageEffectPos ) )
        {
            return JsonTool.Log("damageEffectPos", false);
        }

        // A plain number n means a square n×n footprint; for example, 2 gives 2×2 with chipMax 2.
        // An object is parsed into chipSize_, and anything else fails. An absent key restores 1×1.
        if ( json.HasField("chipSize") )
        {
            JSONObject chipSize_j = json["chipSize"];
            if ( chipSize_j.IsNumber )
            {
                this.chipSize = new dmChipPos((int)chipSize_j.i,(int)chipSize_j.i);
            }
            else if ( this.chipSize_.Parse(chipSize_j) )
            {
                // Parse filled chipSize_ directly, bypassing the setter, so chipMax_ has to be
                // recomputed here.
                SetChipSize(this.chipSize_);
            }
            else
            {
                return JsonTool.Log("chipSize", false);
            }
        }
        else
        {
            this.chipSize = new dmChipPos(1, 1);
        }

        // Must be a JSON bool when present; anything else fails.
        if ( json.HasField("canStack") )
        {
            JSONObject stack = json["canStack"];
            if ( !stack.IsBool )
            {
                return JsonTool.Log("canStack:" + json.ToString(), false);
            }
            this.canStack = stack.b;
        }
        else
        {
            this.canStack = false;
        }

        // Defaults to true, so elements are breakable unless the JSON says otherwise.
        if (json.HasField("canBroken"))
        {
            if (!json.GetField(ref this.canBroken, "canBroken"))
            {
                return JsonTool.Log("canBroken", false);
            }
        }
        else
        {
            this.canBroken = true;
        }

        if ( json.HasField("summonCost") )
        {
            JSONObject summonCost = json["summonCost"];
            if ( !summonCost.IsNumber )
            {
                return JsonTool.Log("summonCost", false);
            }
            this.summonCost = (int)summonCost.i;
        }
        else
        {
            this.summonCost = 0;
        }

        // The HP and ATK starting and maximum values must all be JSON numbers. The starting values
        // are truncated to int, and the maxima are kept as float.
        JSONObject hp = json["initialHp"];
        if ( !hp.IsNumber )
        {
            return JsonTool.Log("initalHp", false);
        }
        this.initialHp = (int)hp.i;

        JSONObject growMaximumHp = json["growMaximumHp"];
        if ( !growMaximumHp.IsNumber )
        {
            return JsonTool.Log("growMaximumHp", false);
        }
        this.growMaximumHp = growMaximumHp.f;

        JSONObject atk = json["initialAtk"];
        if ( !atk.IsNumber )
        {
            return JsonTool.Log("initialAtk", false);
        }
        this.initialAtk = (int)atk.i;

        JSONObject growMaximumAtk = json["growMaximumAtk"];
        if ( !growMaximumAtk.IsNumber )
        {
            return JsonTool.Log("growMaximumAtk", false);
        }
        this.growMaximumAtk = growMaximumAtk.f;

        
        // "growCurve" sets both curves, and the specific keys then override it. For example,
        // growCurve 2 with growCurveAtk 3 gives HP curve 2 and ATK curve 3. With none of the three
        // keys, the curves keep their current values, which are 0 on a fresh object.
        int growCurve;
        if (json.HasField("growCurve"))
        {
            growCurve = 0;
            if ( !json.GetField(ref growCurve, "growCurve") )
            {
                return JsonTool.Log("growCurve", false);
            }

            this.growCurveHp = growCurve;
            this.growCurveAtk = growCurve;
        }

        if ( json.HasField("growCurveHp") )
        {
            if ( !json.GetField(ref this.growCurveHp, "growCurveHp") )
            {
                return JsonTool.Log("growCurveHp", false);
            }
        }
        if ( json.HasField("growCurveAtk") )
        {
            if ( !json.GetField(ref this.growCurveAtk, "growCurveAtk") )
            {
                return JsonTool.Log("growCurveAtk", false);
            }
        }

        // A fresh skill object is made on every parse, so no earlier skill state carries over.
        if (json.HasField("activeSkill") && ! json["activeSkill"].IsNull )
        {
            this.activeSkill = new dmActiveSkillData();
            if ( !this.activeSkill.Parse( json["activeSkill"] ) )
            {
                return JsonTool.Log("activeSkill", false);
            }
        }
        else
        {
            this.activeSkill = null;
        }

        // "passiveSkills" wins over "passiveSkill". It accepts a single object or an array of
        // objects, and a value of any other kind leaves the list empty.
        this.passiveSkills.Clear();
        JSONObject passive_field = null;
        if ( json.HasField("passiveSkills") )
        {
            passive_field = json["passiveSkills"];
        }
        else if ( json.HasField("passiveSkill") )
        {
            passive_field = json["passiveSkill"];
        }

        if ( passive_field != null )
        {
            if ( passive_field.IsObject )
            {
                dmPassiveSkillData passive = new dmPassiveSkillData();
                if ( !passive.Parse( passive_field ) )
                {
                    return JsonTool.Log("passiveSkills:" + passive_field.ToString(), false);
                }
                this.passiveSkills.Add(passive);
            }
            else if ( passive_field.IsArray )
            {
                foreach ( var jelem in passive_field.list )
                {
                    dmPassiveSkillData passive = new dmPassiveSkillData();
                    if (!passive.Parse(jelem))
                    {
                        return JsonTool.Log("passiveSkills:" + jelem.ToString(), false);
                    }
                    this.passiveSkills.Add(passive);
                }
            }
        }

        // Parsed into the existing move object. An absent or null key replaces it with a default
        // one.
        if (json.HasField("move") && ! json["move"].IsNull )
        {
            if ( !this.move.Parse(json["move"]) )
            {
                return JsonTool.Log("move", false);
            }
        }
        else
        {
            this.move = new dmMoveAttr();
        }

        // Must be a number when present; otherwise 0.
        if ( json.HasField("detectRange") )
        {
            if ( ! json["detectRange"].IsNumber )
            {
                return JsonTool.Log("detectRange", false);
            }
            this.detectRange = json["detectRange"].f;
        }
        else
        {
            this.detectRange = 0.0f;
        }

        // Each entry is sorted in order. The 通常 entry is skipped. The long-range string sets the
        // flag, a recognised division name goes to firstTargetDivision, and any other text becomes
        // a tag. For example, [通常, 攻撃範囲, "X"] gives the flag true and the tag set {"X"}.
        this.firstTarget = null;
        this.firstTargetDivision = null;
        this.firstTargetLongRange = false;
        if (json.HasField("firstTarget"))
        {
            JSONObject firstTarget = json["firstTarget"];
            if (firstTarget.IsString)
            {
                if (!firstTarget.str.Equals("通常"))
                {
                    DivisionType firstTargetDivType = DivisionType.Void;
                    if (firstTarget.str.Equals(FIRST_TARGET_LONGRANGE_STRING))
                    {
                        this.firstTargetLongRange = true;
                    }
                    else if (dmDivisionData.TryString2Division(firstTarget.str, ref firstTargetDivType))
                    {
                        if (this.firstTargetDivision == null)
                            this.firstTargetDivision = new HashSet<DivisionType>();
                        this.firstTargetDivision.Add(firstTargetDivType);
                    }
                    else
                    {
                        if (this.firstTarget == null)
                            this.firstTarget = new HashSet<string>();
                        this.firstTarget.Add(firstTarget.str);
                    }
                }
            }
            else if (firstTarget.IsArray)
            {
                // The array form applies the same sorting per item and fails on the first
                // non-string item.
                foreach (var jelem in firstTarget.list)
                {
                    if (!jelem.IsString)
                    {
                        return JsonTool.Log("firstTarget", false);
                    }
                    if (jelem.str.Equals("通常"))
                    {
                        continue;
                    }
                    var firstTargetDivType = DivisionType.Void;
                    if (jelem.str.Equals(FIRST_TARGET_LONGRANGE_STRING))
                    {
                        this.firstTargetLongRange = true;
                    }
                    else if (dmDivisionData.TryString2Division(jelem.str, ref firstTargetDivType))
                    {
                        if (this.firstTargetDivision == null)
                            this.firstTargetDivision = new HashSet<DivisionType>();
                        this.firstTargetDivision.Add(firstTargetDivType);
                    }
                    else
                    {
                        if (this.firstTarget == null)
                            this.firstTarget = new HashSet<string>();
                        this.firstTarget.Add(jelem.str);
                    }
                }
            }
            else
            {
                return JsonTool.Log("firstTarget", false);
            }
        }

        // Parsed into the existing attack data, or replaced with a default when the key is absent
        // or null.
        if ( json.HasField("attackData") && ! json["attackData"].IsNull )
        {
            if ( !this.attackData.Parse(json["attackData"]) )
            {
                return JsonTool.Log("attackData", false);
            }
        }
        else
        {
           this.attackData = new dmAttackData();
        }

        // Accepts an AI member name or a number. A number is cast straight to the enum, so its
        // value is not range-checked.
        JSONObject ai_j = json["ai"];
        if ( ai_j.IsString )
        {
            if ( ! JsonTool.TryParse<AI>(ai_j, ref this.ai) )
            {
                return JsonTool.Log("ai", false);
            }
        }
        else if ( ai_j.IsNumber )
        {
            this.ai = (AI)json["ai"].i;
        }
        else
        {
            JsonTool.Log("ai", false);
        }

        // Must be a number. intelligent is derived from it further down.
        if ( ! json["iq"].IsNumber )
        {
            return JsonTool.Log("attackData", false);
        }
        this.iq = json["iq"].f;

        this.voices = dmVoiceData.ParseVoiceData(json);

        // Reset before parsing, so an absent or JSON-null value leaves default evolution data and
        // CanRealtimeEvolve reads false.
        this.realtimeEvolve.Reset();
        if (json.HasField("realtimeEvolve"))
        {
            var realE_j = json["realtimeEvolve"];
            if ( !realE_j.IsNull && !this.realtimeEvolve.Parse(realE_j) )
            {
                return JsonTool.Log("realtimeEvolve", false);
            }
        }

        // Cleared so that a re-parse does not append to earlier items.
        this.inventory.Clear();
        if (json.HasField("inventory"))
        {
            JSONObject inventory_j = json["inventory"];
            if (inventory_j.IsObject || inventory_j.IsNumber )
            {
                dmItemSet itemSet = new dmItemSet();
                if (!itemSet.Parse(inventory_j))
                {
                    return JsonTool.Log("inventory", false);
                }

                this.inventory.Add(itemSet);
            }
            else if (inventory_j.IsArray)
            {
                foreach (var jelem in inventory_j.list)
                {
                    dmItemSet itemSet = new dmItemSet();
                    if (!itemSet.Parse(jelem))
                    {
                        return JsonTool.Log("inventory", false);
                    }
                    this.inventory.Add(itemSet);
                }
            }
        }

        // All three extensions are cleared first. Then only the one matching type is required and
        // parsed. On a failed parse it is nulled again so that no half-filled object remains.
        this.gimmick = null;
        this.circle = null;
        this.daemon = null;
        switch ( this.type )
        {
            case ElementType.Gimmick:
                {
                    if ( !json.HasField("gimmick") )
                    {
                        return JsonTool.Log("gimmick", false);
                    }
                    this.gimmick = new dmExtendGimmickData();
                    if ( !this.gimmick.Parse( json["gimmick"] ) )
                    {
                        this.gimmick = null;
                        return JsonTool.Log("gimmick", false);
                    }
                    break;
                }
            case ElementType.Circle:
                {
                    if ( !json.HasField("circle") )
                    {
                        return JsonTool.Log("circle", false);
                    }
                    this.circle = new dmExtendCircleData();
                    if ( !this.circle.Parse( json["circle"] ) )
                    {
                        this.circle = null;
                        return JsonTool.Log("circle", false);
                    }
                    break;
                }
            case ElementType.Daemon:
                {
                    if ( !json.HasField("daemon") )
                    {
                        return JsonTool.Log("daemon", false);
                    }
                    this.daemon = new dmExtendDaemonData();
                    if ( !this.daemon.Parse( json["daemon"] ) )
                    {
                        this.daemon = null;
                        return JsonTool.Log("daemon", false);
                    }
                    break;
                }
        }

        // Must be a JSON bool when present.
        this.alreadyAcquireFlag = false;
        if ( json.HasField("alreadyAcquireFlag") )
        {
            var alFlag = json["alreadyAcquireFlag"];
            if ( !alFlag.IsBool )
            {
                return JsonTool.Log("alreadyAcquireFlag", false);
            }
            this.alreadyAcquireFlag = alFlag.b;
        }

        // A division name is stored as a value. An unrecognised name is logged and the value
        // becomes Void, the initial value of div. An empty or non-string value gives null.
        if ( json.HasField("holding") )
        {
            var div = DivisionType.Void;
            if ( json["holding"].IsString && !string.IsNullOrEmpty(json["holding"].str) )
            {
                if ( !dmDivisionData.TryString2Division(json["holding"].str, ref div) )
                {
                    JsonTool.Log("holding", false);
                }
                this.holding = div;
            }
            else
            {
                this.holding = null;
            }
        }
        else
        {
            this.holding = null;
        }

        // "affectAttr" wins over "affect". With neither key, an unbreakable gimmick is flagged as
        // neither an attack target nor a buff target, and everything else keeps the reset flags.
        this.affect.Reset();
        JSONObject affect_j = null;
        if ( json.HasField("affectAttr") )
        {
            affect_j = json["affectAttr"];
        }
        else if ( json.HasField( "affect" ) )
        {
            affect_j = json["affect"];
        }
        if ( affect_j != null )
        {
            if ( !this.affect.Parse(affect_j) )
            {
                return JsonTool.Log("affect:" + affect_j.ToString(), false);
            }
        }
        else if ( this.type == dmElementData.ElementType.Gimmick && !this.canBroken )
        {
            this.affect.SetAffectTargetFlag( dmElementData.AffectAttr.NoAttackTarget, true);
            this.affect.SetAffectTargetFlag( dmElementData.AffectAttr.NoBuffTarget, true);
        }
        // The level from iq is the default, and an explicit "intelligent" value overrides it. For
        // example, iq 0.5 alone gives Normal.
        this.intelligent = IQ2Intelligent( this.iq );
        if ( json.HasField("intelligent") && ! JsonTool.TryParse<Intelligent>( json["intelligent"], ref this.intelligent ) )
        {
            return JsonTool.Log("intelligent", false);
        }

        // 敵は移動属性として運ばれるを持つ
        if (this.type == dmElementData.ElementType.Enemy)
        {
            // move.tags can be null after parsing, so the set is created before the tag is added.
            if (this.move.tags == null)
            {
                this.move.tags = new HashSet<dmMoveAttr.Tag>();
            }
            this.move.tags.Add(dmMoveAttr.Tag.Transporter);
        }

        // An explicit false clears bundle and prefab, so no model asset is looked up. An absent
        // key derives the flag from whether both names exist.
        if (json.HasField("hasModel"))
        {
            if (!json.GetField(ref this.hasModel, "hasModel"))
            {
                return JsonTool.Log("hasModel", false);
            }
            if (!this.hasModel)
            {
                this.bundle = null;
                this.prefab = null;
            }
        }
        else
        {
            this.hasModel = this.bundle != null && this.prefab != null;
        }

        // The referenced element is looked up by number in the dataset singleton. If Find gives
        // null, SetRealtimeEvolveBaseSpec makes this element its own base. With no key, the
        // element is its own base.
        if (json.HasField("realtimeEvolveBaseSpec"))
        {
            int baseNo = 0;
            if (!json.GetField(ref baseNo, "realtimeEvolveBaseSpec"))
            {
                return JsonTool.Log("realtimeEvolveBaseSpec", false);
            }
            this.SetRealtimeEvolveBaseSpec(dmElementDataSet.Get().Find(baseNo));
        }
        else
        {
            this.realtimeEvolveBaseSpec_ = this;
        }

        // An unreadable or empty value becomes null.
        if (json.HasField("cv"))
        {
            if (!json.GetField(out this.cv, "cv"))
            {
                this.cv = null;
            }
            if (string.IsNullOrEmpty(this.cv))
            {
                this.cv = null;
            }
        }
        else
        {
            this.cv = null;
        }
        // JSON null clears the list. A non-empty string becomes a one-item list. Every array item
        // must be a non-empty string. Literal backslash-n pairs become line breaks.
        if (json.HasField("flavor"))
        {
            var flavorTextJo = json["flavor"];
            if (flavorTextJo.IsNull)
            {
                this.flavorText = null;
            }
            else if (flavorTextJo.IsString && !string.IsNullOrEmpty(flavorTextJo.str))
            {
                this.flavorText = new List<string>();
                this.flavorText.Add(flavorTextJo.str.Replace("\\n", "\n"));
            }
            else if (flavorTextJo.IsArray)
            {
                foreach (var jelem in flavorTextJo.list)
                {
                    if (!jelem.IsString || string.IsNullOrEmpty(jelem.str))
                    {
                        return JsonTool.Log("flavor array item must be string:" + flavorTextJo.ToString(), false);
                    }
                    if (this.flavorText == null)
                    {
                        this.flavorText = new List<string>();
                    }
                    this.flavorText.Add(jelem.str.Replace("\\n", "\n"));
                }
            }
        }

        // Runs last because it needs the parsed skills and attack data, and it pushes the
        // element's division into them.
        this.ResolveDivision(this.division);

        return true;
    }

    /// <summary>
    /// Writes the fields Parse reads. The required keys are always written; optional ones only when
    /// they differ from Parse's default, for example dictionary only above 0 and hasModel only when
    /// false.
    /// </summary>
    public void Write(JsonTool.Writer writer)
    {
        writer.BeginObject();

        writer.Write("no", this.no);

        if (this.id != null)
        {
            writer.Write("id", this.id);
        }
        if (this.dictionary > 0)
        {
            writer.Write("dictionary", this.dictionary);
        }
        writer.Write("type", type);
        writer.Write("name", name);
        writer.Write("bundle", bundle);
        writer.Write("prefab", prefab);
        writer.Write("rarity", rarity);
        writer.Write("style", style);
        writer.Write("division", division);
        writer.Write("explain", explain);
        writer.Write("personalities", personalities);
        writer.Write("levelupPattern", levelupPattern);
        writer.Write("damageEffectPos", damageEffectPos);
        writer.Write("chipSize", this.chipSize);
        writer.Write("canStack", canStack);
        writer.Write("canBroken", canBroken);
        writer.Write("summonCost", summonCost);
        writer.Write("initialHp", initialHp);
        writer.Write("growCurveHp", growCurveHp );
        writer.Write("growMaximumHp", growMaximumHp);
        writer.Write("initialAtk", initialAtk);
        writer.Write("growCurveAtk", growCurveAtk );
        writer.Write("growMaximumAtk", growMaximumAtk);

        if (this.activeSkill != null)
        {
            writer.Write("activeSkill", this.activeSkill);
        }
        if (this.passiveSkills != null && this.passiveSkills.Count > 0)
        {
            writer.Write("passiveSkills", this.passiveSkills);
        }
        if (this.move != null)
        {
            writer.Write("move", this.move);
        }

        writer.Write("affect", affect);

        if ( this.holding != null )
        {
            writer.Write("holding", ((DivisionType)this.holding).ToString());
        }
        writer.Write("detectRange", detectRange);

        // Tags, divisions and the long-range string go into one "firstTarget" array. Parse sorts
        // each entry back into its bucket.
        if (this.firstTarget != null || this.firstTargetDivision != null || this.firstTargetLongRange )
        {
            writer.Write((object)"firstTarget");
            writer.BeginArray();
            if (this.firstTarget != null)
            {
                foreach (var t in this.firstTarget)
                {
                    writer.Write((object)t);
                }
            }
            if ( this.firstTargetDivision != null )
            {
                foreach ( var d in this.firstTargetDivision )
                {
                    writer.Write((object)d);
                }
            }
            if ( this.firstTargetLongRange )
            {
                writer.Write( (object)FIRST_TARGET_LONGRANGE_STRING );
            }
            writer.EndArray();
        }

        if (this.personalities != null && this.personalities.Count > 0)
        {
            writer.Write("personalities", this.personalities);
        }
        if ( this.tags != null && this.tags.Count > 0 )
        {
            writer.Write("tags", this.tags);
        }

        if (this.attackData != null)
        {
            writer.Write("attackData", this.attackData);
        }
        writer.Write("ai", this.ai);
        writer.Write("iq", this.iq);
        if (!this.hasModel)
        {
            writer.Write("hasModel", this.hasModel);
        }
        if (this.voices != null)
        {
            writer.Write("voices", this.voices);
        }
        writer.Write("realtimeEvolve", this.realtimeEvolve);
        // Skipped when it equals the level derived from iq, because Parse derives that same value.
        if ( this.intelligent != IQ2Intelligent( this.iq ) )
        {
            writer.Write("intelligent", this.intelligent.ToString() );
        }

        if ( this.inventory != null )
        {
            writer.Write("inventory", this.inventory);
        }

        if ( this.gimmick != null )
        {
            writer.Write( "gimmick", this.gimmick );
        }
        if (this.circle != null)
        {
            writer.Write("circle", this.circle);
        }
        if (this.daemon != null)
        {
            writer.Write("daemon", this.daemon);
        }

        if ( this.alreadyAcquireFlag )
        {
            writer.Write("alreadyAcquireFlag", this.alreadyAcquireFlag);
        }

        // Only a base different from this element is written. Parse treats the missing key as "own
        // base".
        if ( this.realtimeEvolveBaseSpec != null && this.realtimeEvolveBaseSpec.no != this.no )
        {
            writer.Write( "realtimeEvolveBaseSpec", this.realtimeEvolveBaseSpec.no );
        }

        // Written as an explicit flag, because Parse removes the personality entry that could also
        // have set it.
        if (this.isBoostMaterial)
        {
            writer.Write("isBoostMaterial", true);
        }

        if ( this.cv != null )
        {
            writer.Write("cv", this.cv);
        }

        if (this.flavorText != null)
        {
            writer.Write("flavor", this.flavorText);
        }

        writer.EndObject();
    }

    /// <summary>
    /// For daemons, rarity 6 counts as 5, then (rarity + matenRank) × 10; for example, rarity 6
    /// with rank 4 gives 90, and rarity 3 with rank 0 gives 30. Other types ignore matenRank and
    /// use (rarity + 3) × 10, so rarity 2 gives 50.
    /// </summary>
    public static int CalcBaseLimitLevelFromRarity( ElementType type, int rarity, int matenRank = 0 )
    {
        if ( type == ElementType.Daemon )
        {
            // 魔転しなくても合成で最大まで行ける
            if (rarity == 6) rarity--;
            return (rarity + matenRank) * 10;
        }

        return (rarity + 3) * 10;
    }

    /// <summary>
    /// Stores the size and its larger dimension. For example, (3, 2) gives chipMax 3, and (2, 2)
    /// gives 2.
    /// </summary>
    void SetChipSize(dmChipPos size)
    {
        this.chipSize_ = size;
        this.chipMax_ = size.x <= size.z ? size.z : size.x;
    }
    /// <summary>
    /// A null spec makes the element its own base, so the lazy lookup in the getter never runs for
    /// this object.
    /// </summary>
    public void SetRealtimeEvolveBaseSpec( dmElementData spec )
    {
        this.realtimeEvolveBaseSpec_ = spec == null ? this : spec;
    }

    /// <summary>
    /// 属性による技の威力が変わるので注意
    /// </summary>
    /// <param name="div"></param>
    public void ResolveDivision( dmElementData.DivisionType div )
    {
        // Parse calls this with the element's own division. Calling it with another division
        // changes the division held by every passive skill, the active skill and the attack data.
        if (this.passiveSkills != null)
        {
            foreach (var s in this.passiveSkills)
            {
                s.ResolveDivision(div);
            }
        }
        if (this.activeSkill != null)
        {
            this.activeSkill.ResolveDivision(div);
        }
        if ( this.attackData != null )
        {
            this.attackData.ResolveDivision(div);
        }
    }

    /// <summary>
    /// レベルアップ訓練時の訓練経験値
    /// </summary>
    /// <param name="level"></param>
    /// <param name="exp"></param>
    /// <returns></returns>
    public int CalcTrainingExp(int level, int exp)
    {
        // The base value comes from the training table for this element, plus half of exp using
        // integer division. For example, base 100 and exp 51 give 100 + 25 = 125.
        return dmParams.TrainingExpTable().GetBaseExp(this) + exp / 2;
    }

    public bool CanRealtimeEvolve
    {
        get
        {
            // An evolution target number above 0 is what enables real-time evolution.
            return this.realtimeEvolve != null && this.realtimeEvolve.elementNo > 0;
        }
    }

    public bool CanLimitBreak(int level, int maxLevel, int maten)
    {
        // Nothing can be broken past the global maximum level.
        if (maxLevel == dmParams.MaxLevel)
        {
            return false;
        }
        // Daemons must also have reached the maximum maten rank first.
        if (this.type == ElementType.Daemon)
        {
            if (maten < dmParams.MaxMaten)
                return false;
        }
        // The threshold uses the base rarity with rank 4. For example, a daemon with base rarity 5
        // needs level 90, and a non-daemon with rarity 2 needs 50, since the rank is ignored
        // there.
        var limitBorder = CalcBaseLimitLevelFromRarity(this.type, this.baseRarity, 4);
        return level >= limitBorder;
    }


    // -------------------------------------
    // UIアセット名 + UIアセットバンドル名
    // -------------------------------------
    public string questbtn_asset_path()
    {
        // For a daemon base with maten data, the quest button uses the maten base spec's id with a
        // "_0" suffix. Otherwise it falls back to the generic name with maten 0.
        if ( this.realtimeEvolveBaseSpec.daemon != null && this.realtimeEvolveBaseSpec.daemon.maten != null )
        {
            var spec = this.realtimeEvolveBaseSpec.daemon.maten.baseElementSpec;
            if ( spec != null )
            {
                return "QuestBtn_" + spec.id + "_0";
            }
        }
        return asset_path("QuestBtn_", string.Empty, 0);
    }
    public string icon_asset_path(int maten = 0)
    {
        // A maten texture override wins. maten indexes the matens list directly, so it must be a
        // valid index when maten data exists. Otherwise the name is built as "ic_<baseId>", with
        // "_<maten>" added for daemons.
        if ( this.realtimeEvolveBaseSpec.daemon != null && this.realtimeEvolveBaseSpec.daemon.maten != null )
        {
            var path = this.realtimeEvolveBaseSpec.daemon.maten.matens[maten].textures.ic;
            if ( path != null )
            {
                return path;
            }
        }
        return asset_path("ic_", string.Empty, maten);
    }
    public string card_asset_path(int maten = 0)
    {
        // Same lookup as the icon, using the card texture override or the "cd_" prefix.
        if (this.realtimeEvolveBaseSpec.daemon != null && this.realtimeEvolveBaseSpec.daemon.maten != null)
        {
            var path = this.realtimeEvolveBaseSpec.daemon.maten.matens[maten].textures.cd;
            if (path != null)
            {
                return path;
            }
        }
        return asset_path("cd_", string.Empty, maten);
    }
    public string deck_asset_path(int maten = 0)
    {
        // Same lookup as the icon, using the deck texture override or the "deck_" prefix.
        if (this.realtimeEvolveBaseSpec.daemon != null && this.realtimeEvolveBaseSpec.daemon.maten != null)
        {
            var path = this.realtimeEvolveBaseSpec.daemon.maten.matens[maten].textures.deck;
            if (path != null)
            {
                return path;
            }
        }
        return asset_path("deck_", string.Empty, maten);
    }
    public string illust_asset_path(int maten = 0)
    {
        // Same lookup as the icon, using the illustration texture override or the "il_" prefix.
        if (this.realtimeEvolveBaseSpec.daemon != null && this.realtimeEvolveBaseSpec.daemon.maten != null)
        {
            var path = this.realtimeEvolveBaseSpec.daemon.maten.matens[maten].textures.il;
            if (path != null)
            {
                return path;
            }
        }
        return asset_path("il_", string.Empty, maten);
    }
    public string graphic_asset_path( string face, int maten = 0 )
    {
        // The override path gets "_<face>" appended. Non-daemons without an override fall back to
        // the card asset with maten 0, and face is not used for them.
        if (this.realtimeEvolveBaseSpec.daemon != null && this.realtimeEvolveBaseSpec.daemon.maten != null)
        {
            var path = this.realtimeEvolveBaseSpec.daemon.maten.matens[maten].textures.gp;
            if (path != null)
            {
                return path + "_" + face;
            }
        }
        if ( type == ElementType.Daemon )
        {
            return asset_path("gp_", "_" + face, maten);
        }
        return asset_path( "cd_", string.Empty, 0 );
    }

    // -------------------------
    // UIアセットバンドルパス
    // -------------------------
    public string icon_bundle_path(int maten = 0)
    {
        // An override becomes "<baseSpecId>/<path>.bundle", all lower-cased. For example, base id
        // "X" with path "Ic_A" gives "x/ic_a.bundle".
        var daemon = this.realtimeEvolveBaseSpec.daemon;
        if (daemon != null && daemon.maten != null)
        {
            var path = daemon.maten.matens[maten].textures.ic;
            if ( path != null )
            {
                var mod = daemon.maten.baseElementSpec.id + "/" + path + ".bundle";
                return mod.ToLower();
            }
        }
        return bundle_path("ic_", string.Empty, maten);
    }
    public string card_bundle_path(int maten = 0)
    {
        // Same pattern as icon_bundle_path, using the card texture override or the "cd_" prefix.
        var daemon = this.realtimeEvolveBaseSpec.daemon;
        if (daemon != null && daemon.maten != null)
        {
            var path = daemon.maten.matens[maten].textures.cd;
            if (path != null)
            {
                var mod = daemon.maten.baseElementSpec.id + "/" + path + ".bundle";
                return mod.ToLower();
            }
        }
        return bundle_path("cd_", string.Empty, maten);
    }
    public string deck_bundle_path(int maten)
    {
        // Same pattern as icon_bundle_path, using the deck texture. Unlike the icon and card
        // versions, maten has no default here.
        var daemon = this.realtimeEvolveBaseSpec.daemon;
        if (daemon != null && daemon.maten != null)
        {
            var path = daemon.maten.matens[maten].textures.deck;
            if (path != null)
            {
                var mod = daemon.maten.baseElementSpec.id + "/" + path + ".bundle";
                return mod.ToLower();
            }
        }
        return bundle_path("deck_", string.Empty, maten);
    }
    public string illust_bundle_path(int maten)
    {
        // Same pattern as icon_bundle_path, using the illustration texture.
        var daemon = this.realtimeEvolveBaseSpec.daemon;
        if (daemon != null && daemon.maten != null)
        {
            var path = daemon.maten.matens[maten].textures.il;
            if (path != null)
            {
                var mod = daemon.maten.baseElementSpec.id + "/" + path + ".bundle";
                return mod.ToLower();
            }
        }
        return bundle_path("il_", string.Empty, maten);
    }
    public string graphic_bundle_path(string face, int maten = 0)
    {
        // Adds the lower-cased face before ".bundle". Non-daemons fall back to the card bundle
        // with maten 0, matching graphic_asset_path.
        var daemon = this.realtimeEvolveBaseSpec.daemon;
        if (daemon != null && daemon.maten != null)
        {
            var path = daemon.maten.matens[maten].textures.gp;
            if ( path != null )
            {
                var mod = daemon.maten.baseElementSpec.id + "/" + path + "_" + face.ToLower() + ".bundle";
                return mod.ToLower();
            }
        }
        if ( type == ElementType.Daemon )
        {
            return bundle_path("gp_", "_" + face.ToLower(), maten);
        }
        return bundle_path("cd_", string.Empty, 0);
    }

    /// <summary>
    /// The folder is the lower-cased base spec id. For example, id "D0000_Anri", prefix "ic_" and
    /// maten 2 on a daemon give "d0000_anri/ic_d0000_anri_2.bundle"; a non-daemon gives
    /// "d0000_anri/ic_d0000_anri.bundle". The prefix and postfix are not lower-cased here.
    /// </summary>
    string bundle_path( string prefix, string postfix, int maten )
    {
        var dirName = this.realtimeEvolveBaseSpec.id.ToLower();
        if ( type == ElementType.Daemon )
        {
            return dirName + "/" + prefix + dirName + "_" + maten.ToString() + postfix + ".bundle";
        }
        else
        {
            return dirName + "/" + prefix + dirName + postfix + ".bundle";
        }
    }
    string asset_path( string prefix, string postfix, int maten )
    {
        // Whether to add a maten suffix depends on this element's type, while the id comes from
        // the base spec. For example, a daemon with base id "X" gives "ic_X_2" for maten 2, with
        // the original letter case kept.
        if (type == ElementType.Daemon)
        {
            return prefix + this.realtimeEvolveBaseSpec.id + "_" + maten.ToString() + postfix;
        }
        else
        {
            return prefix + this.realtimeEvolveBaseSpec.id + postfix;
        }
    }

    /// <summary>
    /// 優先ターゲットに含まれるか
    /// tag, division, 攻撃範囲 全て調べる
    /// </summary>
    /// <param name="target"></param>
    /// <returns></returns>
    public bool isContainFirstTarget(dmElementData target)
    {
        // 攻撃範囲優先の場合、相手の攻撃が遠距離なら含まれる
        if (firstTargetLongRange && target.attackData != null && target.attackData.isLongRange)
        {
            // Requires the target's attackData to exist and report long range.
            return true;
        }

        // 属性に含まれているか
        if (this.firstTargetDivision != null && this.firstTargetDivision.Contains(target.division))
        {
            return true;
        }
        // タグに含まれているか
        if (this.firstTarget != null && this.firstTarget.Overlaps(target.tags))
        {
            // target.tags may be the same set object as target.personalities, so a personality
            // entry can match here too.
            return true;
        }

        // An element with both priority sets null and the long-range flag off never matches any
        // target.
        return false;
    }

    public bool Save()
    {
        // Stores this object through dmCrypt under a path keyed by no, for example
        // "/spec/elemdata/12", and returns dmCrypt's result.
        var err = dmCrypt.WriteToFile("/spec/elemdata/" + no.ToString(), this);

        return err;
    }

    public enum AffectAttr
    {
        /// <summary>
        /// Dump loops from 0 up to Max, so new flags must go before Max.
        /// </summary>
        NoAttackTarget,  // 攻撃しない
        NoBuffTarget,    // バフしない
        Max
    }
    public enum AI
    {
        /// <summary>
        /// Parse casts numeric "ai" values straight to these members, so their numbers are part of
        /// the data format.
        /// </summary>
        Normal,        // 基本、歩いてくる
        LongRangeKeep, // 遠距離を維持して必ず攻撃してくる
        LongRangeHeal, // 遠距離を維持ししかも回復してくる
        Defence,       // 防御役
        Escape,        // 逃げる
        Mage,          // 魔法陣を攻撃してくる
        RearGuard,     // 後衛向け、攻撃範囲に入ったら前進せず最後まで攻撃する
        MidFielder,     // 中衛
        /// <summary>
        /// Explicitly 8, the value that follows MidFielder's implicit 7.
        /// </summary>
        MidFielderHeal = 8, //中衛ヒーラー
    }

    public enum DivisionType
    {
        /// <summary>
        /// Void is the default when a holding division name cannot be recognised.
        /// </summary>
        Void,
        Light,
        Dark,
        Fire,
        Water,
        Earth,
        Inherit,
    }

    public enum ElementType
    {
        /// <summary>
        /// Numbers are explicit because the data can hold them and Write may emit them.
        /// </summary>
        Daemon = 0,
        Circle = 1,
        Monster = 2,
        Gimmick = 3,
        Gate = 4,
        Enemy = 5,
        Obstacle = 6,
        // Other names of Daemon used by the callers (voices, summon pickup, real-time evolution)
        Main = Daemon,
        Character = Daemon,
        Normal = Daemon,
        Player = Daemon,
    }

    /// <summary>
    /// 知能レベル。別途、より詳細なパラメータとして0.0f～1.0fを保持しておく
    /// </summary>
    public enum Intelligent
    {
        /// <summary>
        /// Ordered from smartest down. IQ2Intelligent returns this member for iq of 0.7 or more.
        /// </summary>
        Hight,
        Normal,
        Low,
        /// <summary>
        /// Sentinel after the real levels; IQ2Intelligent never returns it.
        /// </summary>
        Max
    }

    public enum Style
    {
        /// <summary>
        /// Parse uses this member when the JSON has no "style" key.
        /// </summary>
        Object, // オブジェクト
        Stationary, // オブジェクト待機
    }
}
