/*
 * Wraps one element division type and gives it a damage multiplier table, conversions to and from
 * Japanese or English text, and icon sprites. The multiplier table and the icon array are static
 * and lazily built: CalcCoef fills the table on first use, and GetIconSprite loads the icons on
 * first use or after ClearIconSprite. Both the table and the icon array are indexed by the enum's
 * integer value.
 */
using UnityEngine;

public struct dmDivisionData {
    public dmElementData.DivisionType value;

    public dmDivisionData(dmElementData.DivisionType div) {
        value = div;
    }

    /// <summary>
    /// 攻撃側と防御側の属性が与えられた際の、攻撃側乗算補正係数を返す
    /// </summary>
    /// <param name="attack"></param>
    /// <param name="defence"></param>
    /// <returns></returns>
    public static float CalcCoef( dmElementData.DivisionType attack, dmElementData.DivisionType defence ) {
        // The integer values become row and column indices, so each type's value must match its
        // row and column in the table below.
        int attack_type = (int)attack;
        int defence_type = (int)defence;

        if( coefTable == null ) {
            makeCoefTable();
        }

        // Example: in the row labelled 火 (fire attacking), the 地 column gives 1.50f and the 水
        // column gives 0.75f.
        return coefTable[attack_type, defence_type];
    }

    /// <summary>
    /// Stays null until the first CalcCoef call; rows are the attacker and columns the defender.
    /// </summary>
    static float[,] coefTable = null;

    static void makeCoefTable() {
        coefTable = new float[,]
        {
        //               防御側---------------------------
        //             無属性  光    闇    火    水    地    攻撃側
            {  1.00f, 0.75f, 1.25f, 1.00f, 1.00f, 1.00f }, // 無属性
            {  0.75f, 0.75f, 1.50f, 0.75f, 0.75f, 0.75f }, // 光
            {  1.25f, 1.50f, 1.25f, 1.25f, 1.25f, 1.25f }, // 闇
            {  1.00f, 0.75f, 1.25f, 1.00f, 0.75f, 1.50f }, // 火
            {  1.00f, 0.75f, 1.25f, 1.50f, 1.00f, 0.75f }, // 水
            {  1.00f, 0.75f, 1.25f, 0.75f, 1.50f, 1.00f }  // 地
        };
    }

    public override int GetHashCode() { return value.GetHashCode(); }

    public override bool Equals(object obj) {
        // This instance exists only to get the struct's runtime type. A boxed DivisionType is a
        // different type, so it compares unequal here even though Equals(DivisionType) would match
        // it.
        dmDivisionData type = new dmDivisionData( dmElementData.DivisionType.Void );
        if(obj == null || type.GetType() != obj.GetType()) {
            return false;
            
        } else {
            dmDivisionData div = (dmDivisionData)obj;
            return this.value == div.value;
        }
    }
    public bool Equals(dmDivisionData other) {
        return this.value == other.value;
    }

    public bool Equals(dmElementData.DivisionType other) {
        return this.value == other;
    }

    /// <summary>
    /// 漢字、英語を解釈するstringを属性に直して変換するよ
    /// 入力できない場合はfalseを返します。
    /// 変換できた場合はdivに属性が入ります
    /// </summary>
    /// <param name="str"></param>
    /// <param name="div"></param>
    /// <returns></returns>
    public static bool TryString2Division(string str, ref dmElementData.DivisionType div) {
        // A null str throws here. ToLower only changes the English spellings, so "Fire" and "FIRE"
        // both match, while the kanji forms must match exactly.
        var simple_str = str.ToLower();
        
        switch(simple_str) {
            case "無": case "無属性": case "void": case "nothing":
                div = dmElementData.DivisionType.Void; return true;
            case "光": case "光属性": case "light":
                div = dmElementData.DivisionType.Light; return true;
            case "闇": case "闇属性": case "dark":
                div = dmElementData.DivisionType.Dark; return true;
            case "火": case "火属性": case "fire":
                div = dmElementData.DivisionType.Fire; return true;
            case "水": case "水属性": case "water":
                div = dmElementData.DivisionType.Water; return true;
            case "地": case "地属性": case "earth":
                div = dmElementData.DivisionType.Earth; return true;
        }

        // On no match, div keeps whatever value the caller passed in.
        return false;
    }

    /// <summary>
    /// TryString2Divisionのラッパー 入力できない場合はVoid
    /// </summary>
    /// <param name="str"></param>
    /// <returns></returns>
    public static dmElementData.DivisionType String2Division(string str) {

        // Starting at Void means unrecognised text such as "wind" also returns Void, the same
        // result as "void".
        dmElementData.DivisionType div = dmElementData.DivisionType.Void;

        TryString2Division( str, ref div );

        return div;
    }

    public static string Division2Japanease( dmElementData.DivisionType div ) {
        switch( div ) {
            case dmElementData.DivisionType.Void: return "無属性";
            case dmElementData.DivisionType.Light: return "光属性";
            case dmElementData.DivisionType.Dark: return "闇属性";
            case dmElementData.DivisionType.Fire: return "火属性";
            case dmElementData.DivisionType.Water: return "水属性";
            case dmElementData.DivisionType.Earth: return "地属性";
            // Values outside the six named types give an empty string.
            default: return string.Empty;
        }
    }
    
    public string ToJapanease() {
        return Division2Japanease( value );
    }

    /// <summary>
    /// Lists all six types, but in a different order from the table rows, with Void last.
    /// </summary>
    public static dmElementData.DivisionType[] Set = {
        dmElementData.DivisionType.Light,
        dmElementData.DivisionType.Dark,
        dmElementData.DivisionType.Fire,
        dmElementData.DivisionType.Water,
        dmElementData.DivisionType.Earth,
        dmElementData.DivisionType.Void
    };

    static Sprite[] icons = null;// アイコンスプライト

    /// <summary>
    /// 属性アイコンリソースから一括スプライトデータを呼ぶ
    /// </summary>
    static void LoadIcons() {
        // The asset must be a GameObject carrying a dmDivisionIconResource component.
        var loaded = Resources.Load<GameObject>( "DivisionIconResource" );

        var instance = GameObject.Instantiate(loaded);
        
        // The instance is kept across scene loads. Every LoadIcons call makes a new instance, so
        // each reload after ClearIconSprite adds another object.
        UnityEngine.GameObject.DontDestroyOnLoad(instance);

        dmDivisionIconResource res = instance.GetComponent<dmDivisionIconResource>();

        // Six slots, one per type, filled by casting each type to its integer index.
        icons = new Sprite[6];

        icons[(int)dmElementData.DivisionType.Void]  = res.GetIcon( dmElementData.DivisionType.Void );
        icons[(int)dmElementData.DivisionType.Light] = res.GetIcon( dmElementData.DivisionType.Light );
        icons[(int)dmElementData.DivisionType.Dark]  = res.GetIcon( dmElementData.DivisionType.Dark );
        icons[(int)dmElementData.DivisionType.Fire]  = res.GetIcon( dmElementData.DivisionType.Fire );
        icons[(int)dmElementData.DivisionType.Water] = res.GetIcon( dmElementData.DivisionType.Water );
        icons[(int)dmElementData.DivisionType.Earth] = res.GetIcon( dmElementData.DivisionType.Earth );
    }

    /// <summary>
    /// 属性アイコンスプライトデータを取り出す
    /// </summary>
    /// <param name="div">属性</param>
    /// <returns></returns>
    public static Sprite GetIconSprite( dmElementData.DivisionType div ) {
        if(icons == null) {
            LoadIcons();
        }
        return icons[(int)div];
    }

    public static void ClearIconSprite() {
        // The next GetIconSprite call runs LoadIcons again.
        icons = null;
    }
    public override string ToString() {
        switch(value) {

            // Void maps to "nothing", which TryString2Division also accepts, so each of these six
            // strings parses back to the same type.
            case dmElementData.DivisionType.Void:  return "nothing";
            case dmElementData.DivisionType.Light: return "light";
            case dmElementData.DivisionType.Dark:  return "dark";
            case dmElementData.DivisionType.Fire:  return "fire";
            case dmElementData.DivisionType.Water: return "water";
            case dmElementData.DivisionType.Earth: return "earth";
            default: return "unknown";
        }
    }
    
    // DivisionTypeへの暗黙キャスト
    public static implicit operator dmElementData.DivisionType(dmDivisionData div){ 
        // Lets a dmDivisionData be passed directly to CalcCoef, Division2Japanease or
        // GetIconSprite.
        return div.value;
    }
}
