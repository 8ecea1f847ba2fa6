using System.Collections.Generic;

/// <summary>
/// トリガー(dmTrigger)の補助情報: display text, the scale a float value is stored with, the value a
/// trigger reads when nothing was recorded, which genres it can be measured under, and the
/// triggers every quest measures.
/// </summary>
public static class dmTriggerHelper
{
	//! 各クエストで常に計測するトリガー
	static readonly MeasureTriggerData[] defaultMeasureTriggers = {
		new MeasureTriggerData( dmTrigger.Kill, dmTriggerData.Genre.Element ),
		new MeasureTriggerData( dmTrigger.Kill, dmTriggerData.Genre.Character ),
		new MeasureTriggerData( dmTrigger.Killed, dmTriggerData.Genre.Side ),
		new MeasureTriggerData( dmTrigger.LiveCount, dmTriggerData.Genre.Side ),
		new MeasureTriggerData( dmTrigger.ActiveSkillCount, dmTriggerData.Genre.Side ),
		new MeasureTriggerData( dmTrigger.TotalSummonCount, dmTriggerData.Genre.Element ),
		new MeasureTriggerData( dmTrigger.CountinueCount, dmTriggerData.Genre.All ),
		new MeasureTriggerData( dmTrigger.QuestRemainTime, dmTriggerData.Genre.All ),
		new MeasureTriggerData( dmTrigger.QuestLapTime, dmTriggerData.Genre.All ),
		new MeasureTriggerData( dmTrigger.CurrMasterGateHp, dmTriggerData.Genre.All ),
		new MeasureTriggerData( dmTrigger.MasterSkillCount, dmTriggerData.Genre.All ),
	};

	public static IEnumerable<MeasureTriggerData> DefaultMeasureTrigger()
	{
		return defaultMeasureTriggers;
	}

	/// <summary>
	/// Float values are stored as int(value * coef). The BuffMax triggers hold ratios such as 0.3
	/// and are kept in percent; everything else is already a whole count, second or point.
	/// </summary>
	public static float GetCondCoef( dmTrigger trigger )
	{
		return IsBuffMax( trigger ) ? 100f : 1f;
	}

	/// <summary>
	/// The value a trigger reads when nothing has been recorded: full HP for HpRatio, and for the
	/// minimum-tracking KillTime and MinRarity the values dmQuest starts them with (int.MaxValue
	/// and 999999) so that any record is smaller.
	/// </summary>
	public static int GetCondDefault( dmTrigger trigger )
	{
		switch( trigger )
		{
		case dmTrigger.HpRatio:		return 100;
		case dmTrigger.KillTime:	return int.MaxValue;
		case dmTrigger.MinRarity:	return 999999;
		}
		return 0;
	}

	/// <summary>
	/// Quest-wide triggers are measured only under Genre.All. Per-unit states only under
	/// Character. Counters recorded with a target (kills, hits, heals, buff peaks) may also be
	/// filtered by the target's element or personality; the rest by the unit's side, element,
	/// personality or object.
	/// </summary>
	public static bool IsEnableMeasureTrigger( dmTrigger trigger, dmTriggerData.Genre genre )
	{
		if( trigger >= dmTrigger.Max ) return false;
		if( IsGlobal( trigger ) ) return genre == dmTriggerData.Genre.All;

		switch( trigger )
		{
		case dmTrigger.HpRatio:
		case dmTrigger.CurrApproachEnemy:
		case dmTrigger.CurrDebuffCount:
			return genre == dmTriggerData.Genre.Character;
		}

		switch( genre )
		{
		case dmTriggerData.Genre.CharaElement:
		case dmTriggerData.Genre.CharaPersonal:
		case dmTriggerData.Genre.ElementPersonal:
			return HasTarget( trigger );
		}
		return true;
	}

	public static string ToJapanease( dmTrigger trigger )
	{
		bool global, flag, extra;
		string left, right;
		float scale;
		return TranslateJapanease( trigger, out global, out flag, out left, out right, out scale, out extra );
	}

	/// <summary>
	/// Returns the trigger's name. isGlobal: a quest-wide value, shown without a genre. isFlag: a
	/// yes/no value (1 or 0), shown without a number. prefix/suffix: the text around the number.
	/// scale: multiplies a stored value for display. suffixName: the name reads after the number
	/// ("3体以上撃破" style) instead of before it.
	/// </summary>
	public static string TranslateJapanease( dmTrigger trigger, out bool isGlobal, out bool isFlag, out string prefix, out string suffix, out float scale, out bool suffixName )
	{
		isGlobal = IsGlobal( trigger );
		isFlag = false;
		prefix = string.Empty;
		suffix = "回";
		scale = 1f;
		suffixName = false;

		string name = trigger.ToString();

		// バフ系
		if( name.StartsWith( "BuffCount" ) ) return BuffName( name.Substring( 9 ) ) + "発動回数";
		if( name.StartsWith( "BuffMax" ) ) { suffix = "%"; return BuffName( name.Substring( 7 ) ) + "最大値"; }

		// 属性別
		if( name.StartsWith( "DefCount" ) && name.Length > 8 && name != "DefCountDivision" )
			return DivisionName( name.Substring( 8 ) ) + "被攻撃回数";
		if( name.StartsWith( "AtkCount" ) && name.Length > 8 )
			return DivisionName( name.Substring( 8 ) ) + "攻撃回数";

		// 召喚・撃破の累計
		if( name.StartsWith( "TotalSummonCount" ) ) return TypeOrDivisionName( name.Substring( 16 ) ) + "召喚数";
		if( name.StartsWith( "ReadySummonCount" ) ) return TypeOrDivisionName( name.Substring( 16 ) ) + "準備中召喚数";
		if( name.StartsWith( "PlaySummonCount" ) ) return TypeOrDivisionName( name.Substring( 15 ) ) + "戦闘中召喚数";
		if( name.StartsWith( "TotalKilledCount" ) ) { suffix = "体"; return TypeOrDivisionName( name.Substring( 16 ) ) + "撃破された数"; }

		switch( trigger )
		{
		case dmTrigger.Kill:				suffix = "体"; return "撃破数";
		case dmTrigger.Killed:				suffix = "体"; return "撃破された数";
		case dmTrigger.HpRatio:				suffix = "%"; return "HP残量";
		case dmTrigger.DefCountDivision:	suffix = "種"; return "被攻撃属性数";
		case dmTrigger.DefCount:			return "被攻撃回数";
		case dmTrigger.MaxDamage:			suffix = string.Empty; return "最大ダメージ";
		case dmTrigger.Damage:				suffix = string.Empty; return "累計ダメージ";
		case dmTrigger.Heal:				suffix = string.Empty; return "累計回復量";
		case dmTrigger.HealCount:			return "回復回数";
		case dmTrigger.MoveDistance:		suffix = "マス"; return "移動距離";
		case dmTrigger.UseMana:				suffix = string.Empty; return "使用マナ";
		case dmTrigger.CurrDebuffCount:		suffix = "個"; return "現在のデバフ数";
		case dmTrigger.TotalDebuffCount:	suffix = "個"; return "受けたデバフ数";
		case dmTrigger.SummonTime:			suffix = "秒"; return "召喚経過時間";
		case dmTrigger.LifeTime:			suffix = "秒"; return "生存時間";
		case dmTrigger.PoisonCount:			return "毒になった回数";
		case dmTrigger.SlowCount:			return "スロウになった回数";
		case dmTrigger.ParalyzeCount:		return "麻痺になった回数";
		case dmTrigger.AntiActionCount:		return "行動不能になった回数";
		case dmTrigger.AntiAttackCount:		return "攻撃不能になった回数";
		case dmTrigger.AntiMoveCount:		return "移動不能になった回数";
		case dmTrigger.FrameCount:			return "炎上になった回数";
		case dmTrigger.ConfuseCount:		return "混乱になった回数";
		case dmTrigger.FreezeCount:			return "氷結になった回数";
		case dmTrigger.SealCount:			return "封印になった回数";
		case dmTrigger.CurrApproachEnemy:	suffix = "体"; return "接近中の敵数";
		case dmTrigger.NoUseMasterSkill:	suffix = "秒"; return "マスタースキル未使用時間";
		case dmTrigger.NoSummonGimmickTime:	suffix = "秒"; return "ギミック未召喚時間";
		case dmTrigger.NoSummonCircleTime:	suffix = "秒"; return "魔法陣未召喚時間";
		case dmTrigger.NoSummonDaemonTime:	suffix = "秒"; return "魔人未召喚時間";
		case dmTrigger.MasterSkillCount:	return "マスタースキル使用回数";
		case dmTrigger.ActiveSkillCount:	return "アクティブスキル使用回数";
		case dmTrigger.PassiveSkillCount:	return "パッシブスキル発動回数";
		case dmTrigger.CurrEnemyRemain:		suffix = "体"; return "敵残数";
		case dmTrigger.CurrMasterGateHp:	suffix = string.Empty; return "魔王の扉のHP";
		case dmTrigger.QuestRemainTime:		suffix = "秒"; return "残り時間";
		case dmTrigger.QuestLapTime:		suffix = "秒"; return "経過時間";
		case dmTrigger.EnemyApproach:		suffix = "体"; return "敵の侵攻数";
		case dmTrigger.FriendApproach:		suffix = "体"; return "味方の侵攻数";
		case dmTrigger.BothApproach:		suffix = "体"; return "両陣営の侵攻数";
		case dmTrigger.EnemyDeepestFloor:	suffix = "階"; return "敵の最深フロア";
		case dmTrigger.LiveCount:			suffix = "体"; return "生存数";
		case dmTrigger.TotalRealtimeEvolveCount:	return "リアルタイム進化回数";
		case dmTrigger.TotalWallBrokenCount:suffix = "個"; return "壁破壊数";
		case dmTrigger.MaxRarity:			prefix = "★"; suffix = string.Empty; return "最高レアリティ";
		case dmTrigger.MinRarity:			prefix = "★"; suffix = string.Empty; return "最低レアリティ";
		case dmTrigger.CountinueCount:		return "コンティニュー回数";
		case dmTrigger.SummonOnlyPersonality:	isFlag = true; suffix = string.Empty; return "のみ召喚";
		case dmTrigger.SummonNoPersonality:		isFlag = true; suffix = string.Empty; return "を召喚しない";
		case dmTrigger.TotalKilledHelpChara:	suffix = "体"; return "助っ人が撃破された数";
		case dmTrigger.EnemyFrontLine:		suffix = string.Empty; return "敵の最前線";
		case dmTrigger.FriendFrontLine:		suffix = string.Empty; return "味方の最前線";
		case dmTrigger.KillTime:			suffix = "秒"; return "撃破時間";
		}
		return name;
	}

	static bool IsBuffMax( dmTrigger trigger )
	{
		return trigger.ToString().StartsWith( "BuffMax" );
	}

	//! クエスト全体で一つの値しか持たないトリガー
	static bool IsGlobal( dmTrigger trigger )
	{
		if( trigger >= dmTrigger.QuestRemainTime && trigger <= dmTrigger.EnemyDeepestFloor ) return true;
		if( trigger >= dmTrigger.TotalSummonCountMonster && trigger <= dmTrigger.FriendFrontLine )
		{
			// 累計召喚数は属性・特性別にも記録される
			return trigger != dmTrigger.TotalSummonCount;
		}
		switch( trigger )
		{
		case dmTrigger.UseMana:
		case dmTrigger.NoUseMasterSkill:
		case dmTrigger.NoSummonGimmickTime:
		case dmTrigger.NoSummonCircleTime:
		case dmTrigger.NoSummonDaemonTime:
		case dmTrigger.MasterSkillCount:
		case dmTrigger.CurrEnemyRemain:
		case dmTrigger.CurrMasterGateHp:
			return true;
		}
		return false;
	}

	//! 相手側(targetElemNo, targetPersonalities)も記録されるトリガー
	static bool HasTarget( dmTrigger trigger )
	{
		if( trigger >= dmTrigger.BuffCountAddHp && trigger <= dmTrigger.MaxDamage ) return true;
		switch( trigger )
		{
		case dmTrigger.Kill:
		case dmTrigger.Damage:
		case dmTrigger.Heal:
		case dmTrigger.HealCount:
			return true;
		}
		return false;
	}

	static string BuffName( string type )
	{
		switch( type )
		{
		case "AddHp":			return "HP回復";
		case "AddMaxHp":		return "最大HPアップ";
		case "AddAtk":			return "攻撃力アップ";
		case "AddDef":			return "防御力アップ";
		case "AddActSpeed":		return "行動速度アップ";
		case "AddAtkSpeed":		return "攻撃速度アップ";
		case "AddMoveSpeed":	return "移動速度アップ";
		case "AddAtkAttr":		return "攻撃特性付与";
		case "AddMoveAttr":		return "移動特性付与";
		case "AddHeal":			return "回復量アップ";
		case "AddBuffRatio":	return "バフ発動率アップ";
		case "DelDebuffRatio":	return "デバフ発動率ダウン";
		case "InvalidDamage":	return "無敵";
		case "InvalidDebuff":	return "状態異常無効";
		case "Resurrect":		return "復活";
		case "AddTargetLock":	return "ターゲット集中";
		case "DelHp":			return "HPダウン";
		case "DelMaxHp":		return "最大HPダウン";
		case "DelAtk":			return "攻撃力ダウン";
		case "DelDef":			return "防御力ダウン";
		case "DelActSpeed":		return "行動速度ダウン";
		case "DelAtkSpeed":		return "攻撃速度ダウン";
		case "DelMoveSpeed":	return "移動速度ダウン";
		case "DelAtkAttr":		return "攻撃特性無効";
		case "DelMoveAttr":		return "移動特性無効";
		case "DelHeal":			return "回復量ダウン";
		case "DelBuffRatio":	return "バフ発動率ダウン";
		case "AddDebuffRatio":	return "デバフ発動率アップ";
		}
		return type;
	}

	static string DivisionName( string division )
	{
		dmElementData.DivisionType div;
		if( System.Enum.TryParse( division, out div ) ) return dmDivisionData.Division2Japanease( div );
		return division;
	}

	//! "Monster" などの種別名、"Fire" などの属性名、空なら全体
	static string TypeOrDivisionName( string name )
	{
		if( string.IsNullOrEmpty( name ) ) return string.Empty;
		dmElementData.ElementType type;
		if( System.Enum.TryParse( name, out type ) ) return dmElementData.ElemTypeToJapanease( type );
		return DivisionName( name );
	}
}
