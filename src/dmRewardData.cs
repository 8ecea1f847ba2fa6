/*
 * Describes one reward by genre, master number and count, and parses it from and writes it to
 * JSON. Display name, icon resource and rarity are not kept in the JSON. Name and resource are
 * looked up lazily in the element, item, master-skill or powerup-bonus data sets and then cached,
 * while rarity is filled by UpdateRarity or the constructors. Equality uses genre, number and
 * count, and dmRewardList is a plain list of these rewards.
 */
using System;
using System.Collections.Generic;

//-------------------------------------------------------------
// 報酬
public class dmRewardData : JsonTool.IJsonConvetable, IEquatable<dmRewardData>
{
	/// <summary>
	/// The numeric values follow declaration order (Item 0, Chara 1, MasterSkill 2, PowerupBonus
	/// 3), which GetHashCode adds to the number.
	/// </summary>
	public enum Genre
	{
		Item,
		Chara,
        MasterSkill,
        PowerupBonus,
	};

	// ジャンル
	public dmRewardData.Genre genre { get { return genre_; } }
	// 置換No
	public int no { get { return no_; } }
	// 取得数
	public int number { get { return number_; } }
	// 報酬画像
	public dmResourceData resource
	{
		get
		{
			// A lookup that finds nothing leaves resource_ null, so the next access tries again.
			if (this.resource_ != null)
				return this.resource_;
			
			switch (genre)
			{
			case Genre.Chara:	resource_ = GetCharaResource(); break;
			case Genre.Item:	resource_ = GetItemResource(); break;
            case Genre.MasterSkill: resource_ = GetMasterSkillResource(); break;
            case Genre.PowerupBonus: resource_ = GetPowerupBonusResource(); break;
			}
			return resource_;
		}
	}

	// 報酬名
	public string name
	{
		get
		{
            if (this.name_ != null)
                return this.name_;

			// Unlike resource, a failed lookup caches a fixed fallback name, so it is not tried
			// again.
			switch (this.genre)
			{
			case dmRewardData.Genre.Chara:
				{
					var elem = dmElementDataSet.Get().Find(this.no);
					var name = (elem == null ? "不明" : elem.name);
                    name_ = name;
				}
				break;
			case dmRewardData.Genre.Item:
				{
					var item = dmItemDataSet.Get().Find(this.no);
					var name = item == null ? "不明" : item.name;
                    name_ = name;
                }
				break;
            case dmRewardData.Genre.MasterSkill:
                {
                    var mskill = dmMasterSkillDataSet.Get().Find(this.no);
                    var name = mskill == null ? "不明" : mskill.name;
                    name_ = name;
                }
                break;  
            case dmRewardData.Genre.PowerupBonus:
                // Powerup bonuses get one fixed name, whatever their number.
                name_ = "強化ボーナス";
                break;
			}
            return name_;
		}
	}

	// レアリティ(-1:未設定,1:★1,2:★2,...)
	public int rarity { get { return this.rarity_; } }

    // 名称の後ろに個数を入れて表示する場合
    public virtual bool isDisplayNumber
    {
        get
        {
            // Items always show the count; characters show it only when there is more than one.
            return ((this.genre == dmRewardData.Genre.Item) ||
                    (this.genre == dmRewardData.Genre.Chara && this.number > 1));
        }
    }
    dmResourceData GetCharaResource()
	{
		var elem = dmElementDataSet.Get().Find(no);
		if (elem == null)
			return null;
		return new dmResourceData("chara/", elem.icon_bundle_path(0), elem.icon_asset_path(0));
	}

	dmResourceData GetItemResource()
	{
		var item = dmItemDataSet.Get().Find(no);
		if (item == null)
			return null;
		return new dmResourceData(item.prefix, item.bundle, item.icon);
	}

    dmResourceData GetMasterSkillResource()
    {
        var mskill = dmMasterSkillDataSet.Get().Find(no);
        if (mskill == null)
            return null;
        return new dmResourceData("masterskill/", mskill.bundle, mskill.icon);
    }

    /// <summary>
    /// Looks up the bonus, then uses the icon of the element it points to. If either lookup fails,
    /// the result is null.
    /// </summary>
    dmResourceData GetPowerupBonusResource()
    {
        var bonus = dmPowerupBonusDataSet.Get().Find(no);
        if (bonus == null)
            return null;
        var elem = dmElementDataSet.Get().Find(bonus.elementNo);
        if (elem == null)
            return null;
        return new dmResourceData("chara/", elem.icon_bundle_path(0), elem.icon_asset_path(0));
    }

    //---------------------------
    // 文字列化
    public override string ToString()
	{
        // A count of 1 gives just the name. Otherwise the name and count are joined by x, so count
        // 3 gives the name followed by "x3".
        if (number == 1)
            return name;
        else
		    return name + "x" + number.ToString();
	}

	//---------------------------
	// ダンプ
	public string Dump()
	{
		var sb = new System.Text.StringBuilder ();
        Dump(sb);
        return sb.ToString();
	}

	public void Dump(System.Text.StringBuilder sb, string tab = "")
	{
		sb.Append(tab); sb.Append(this.ToString()); sb.Append("\n");
	}
	
	public bool Parse(JSONObject json)
	{
		if(!json.IsObject)
			return JsonTool.Log("dmRewardData MUST BE OBJECT", false);
		if(!json.HasField("genre"))
			return JsonTool.Log("genre NOT FOUND",false);
		if(!json.HasField("no"))
			return JsonTool.Log("no NOT FOUND",false);

		// genre and no are required; number defaults to 1 when missing.
		if (! JsonTool.TryParse(json["genre"], ref genre_))
			return JsonTool.Log("genre", false);
		if (! json.GetField(ref no_, "no"))
			return JsonTool.Log("no", false);
		if (json.HasField("number"))
		{
			if (! json.GetField(ref number_, "number"))
				return JsonTool.Log("number", false);
		}
		else
			number_ = 1;

		// Rarity is not in the JSON, so it is rebuilt from the data sets after each parse.
		UpdateRarity();
		
		return true;
	}

	public void Write(JsonTool.Writer writer)
	{
		writer.BeginObject();
		writer.Write("genre", genre);
		writer.Write("no", no);
		writer.Write("number", number);
		writer.EndObject();
	}

    //---------------------------
    // オーバーライド

    public bool Equals(dmRewardData other)
    {
        if (this.genre != other.genre)
            return false;
        if (this.no != other.no)
            return false;
        if (this.number != other.number)
            return false;
        return true;
    }

    public override bool Equals(System.Object obj)
    {
        if (obj == null)
            return false;
        if (this.GetType() != obj.GetType())
            return false;

        dmRewardData d = obj as dmRewardData;
        return this.Equals(d);
    }

    public override int GetHashCode()
    {
        // Example: no 12 with Chara (1) gives 121. number is left out, which keeps equal rewards
        // in the same bucket.
        return this.no * 10 + (int)this.genre;
    }
	
    //---------------------------
    // ユーティリティ

    protected dmRewardData.Genre genre_ = Genre.Item;
    protected int no_ = 0;
    protected int number_ = 0;
    protected string name_ = null;
    protected dmResourceData resource_ = null;
    /// <summary>
    /// -1 marks unset until UpdateRarity or a constructor fills it.
    /// </summary>
    protected int rarity_ = -1;

    void UpdateRarity()
    {
        // Defaults to 1 when the item or element is not found. Master skills and powerup bonuses
        // always get 6.
        rarity_ = 1;
        switch (genre)
        {
        case Genre.Chara:
            {
                var elem = dmElementDataSet.Get().Find(no);
                if (elem != null)
                    rarity_ = elem.rarity;
            }
            break;
        case Genre.Item:
            {
                var item = dmItemDataSet.Get().Find(no);
                if (item != null)
                    rarity_ = item.rarity;
            }
            break;
        case Genre.MasterSkill:
            {
                rarity_ = 6;
            }
            break;
        case Genre.PowerupBonus:
            {
                rarity_ = 6;
            }
            break;
        }
    }

    public dmRewardData()
	{
	}

    /// <summary>
    /// Copies the number and count from the item set. Rarity is 1 unless the item data is found.
    /// </summary>
    public dmRewardData(dmItemSet item)
    {
        this.genre_ = dmRewardData.Genre.Item;
        this.no_ = item.no;
        this.number_ = item.number;
        this.rarity_ = 1;

        var itemdata = dmItemDataSet.Get().Find(no);
        if (itemdata != null)
            this.rarity_ = itemdata.rarity;
    }

    public dmRewardData(dmCharacter chara)
	{
		this.genre_ = dmRewardData.Genre.Chara;
		this.no_ = chara.elementNo;
		this.number_ = 1;
		// Rarity comes from the character's own element data rather than from a data-set lookup.
		this.rarity_ = chara.elem.rarity;
	}

    public dmRewardData(dmMasterSkillData mskill)
	{
        this.genre_ = dmRewardData.Genre.MasterSkill;
		this.no_ = mskill.no;
		this.number_ = 1;
		this.rarity_ = 6;
	}

    public dmRewardData(dmPowerupBonusData powerupbonus)
	{
        this.genre_ = dmRewardData.Genre.PowerupBonus;
		this.no_ = powerupbonus.no;
		this.number_ = 1;
		this.rarity_ = 6;
	}

	public dmRewardData(dmRewardData.Genre genre, int no, int number=1)
	{
		this.genre_ = genre;
		this.no_ = no;
		this.number_ = number;
		this.UpdateRarity();
	}

    public dmRewardData(JSONObject json)
    {
        // On a failed parse, number and count are set to zero, and genre and rarity keep whatever
        // Parse had already set.
        if (! Parse(json))
        {
            this.no_ = 0;
            this.number_ = 0;
        }
    }
}

//---------------------------------------------------
// 報酬Listクラス
public class dmRewardList : List<dmRewardData>
{
}
