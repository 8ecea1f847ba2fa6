/*
 * Defines dmTrigger, an enum of condition kinds named after kills, buffs, damage, summons and
 * quest timers. It holds no logic, and its members take implicit consecutive integers from zero,
 * with Max as a closing sentinel.
 */
#pragma warning disable 0162


/// <summary>
/// Kill is 0 and each later member is one more, so inserting or reordering members shifts the
/// integer of every member after it, including any stored as numbers.
/// </summary>
public enum dmTrigger {

	// 自分自身の終了
	Kill,
	Killed,

	HpRatio,

	/// <summary>
	/// Most buff triggers come as a Count and Max pair, but AddAtkAttr, AddMoveAttr, InvalidDamage,
	/// InvalidDebuff and AddTargetLock have only a Count member.
	/// </summary>
	BuffCountAddHp,
	BuffMaxAddHp,
	BuffCountAddMaxHp,
	BuffMaxAddMaxHp,
	BuffCountAddAtk,
	BuffMaxAddAtk,
	BuffCountAddDef,
	BuffMaxAddDef,
	BuffCountAddActSpeed,
	BuffMaxAddActSpeed,
	BuffCountAddAtkSpeed,
	BuffMaxAddAtkSpeed,
	BuffCountAddMoveSpeed,
	BuffMaxAddMoveSpeed,
	BuffCountAddAtkAttr,
	BuffCountAddMoveAttr,
	BuffCountAddHeal,
	BuffMaxAddHeal,
	BuffCountAddBuffRatio,
	BuffMaxAddBuffRatio,
	BuffCountDelDebuffRatio,
	BuffMaxDelDebuffRatio,
	BuffCountInvalidDamage,
	BuffCountInvalidDebuff,
	BuffCountResurrect,
	BuffMaxResurrect,
	BuffCountAddTargetLock,

	/// <summary>
	/// In this group only DelHp and DelBuffRatio also have a Max member.
	/// </summary>
	BuffCountDelHp,
	BuffMaxDelHp,
	BuffCountDelMaxHp,
	BuffCountDelAtk,
	BuffCountDelDef,
	BuffCountDelActSpeed,
	BuffCountDelAtkSpeed,
	BuffCountDelMoveSpeed,
	BuffCountDelAtkAttr,
	BuffCountDelMoveAttr,
	BuffCountDelHeal,
	BuffCountDelBuffRatio,
	BuffMaxDelBuffRatio,
	BuffCountAddDebuffRatio,

	/// <summary>
	/// Element members keep the order Void, Light, Dark, Fire, Water, Earth, and that order repeats
	/// in the attack, summon and kill groups.
	/// </summary>
	DefCountVoid,
	DefCountLight,
	DefCountDark,
	DefCountFire,
	DefCountWater,
	DefCountEarth,
	DefCountDivision,
	DefCount,
	MaxDamage,

	Damage,
	Heal,

	HealCount,

	AtkCountVoid,
	AtkCountLight,
	AtkCountDark,
	AtkCountFire,
	AtkCountWater,
	AtkCountEarth,
	AtkCount,

	MoveDistance,

	UseMana,

	CurrDebuffCount,
	TotalDebuffCount,

	SummonTime,
	LifeTime,

	PoisonCount,
	SlowCount,
	ParalyzeCount,
	AntiActionCount,
	AntiAttackCount,
	AntiMoveCount,
	FrameCount,
	ConfuseCount,
	FreezeCount,
	SealCount,

	CurrApproachEnemy,
	NoUseMasterSkill,

	NoSummonGimmickTime,
	NoSummonCircleTime,
	NoSummonDaemonTime,

	MasterSkillCount,
	ActiveSkillCount,
	PassiveSkillCount,

	CurrEnemyRemain,

	CurrMasterGateHp,

	QuestRemainTime,
	QuestLapTime,

	EnemyApproach,
	FriendApproach,
	BothApproach,

	EnemyDeepestFloor,

	LiveCount,

	/// <summary>
	/// Each summon group lists Monster, Daemon, Circle and Gimmick, then the six elements, then an
	/// unsuffixed total, which is a separate member.
	/// </summary>
	TotalSummonCountMonster,
	TotalSummonCountDaemon,
	TotalSummonCountCircle,
	TotalSummonCountGimmick,
	TotalSummonCountVoid,
	TotalSummonCountLight,
	TotalSummonCountDark,
	TotalSummonCountFire,
	TotalSummonCountWater,
	TotalSummonCountEarth,
	TotalSummonCount,

	ReadySummonCountMonster,
	ReadySummonCountDaemon,
	ReadySummonCountCircle,
	ReadySummonCountGimmick,
	ReadySummonCountVoid,
	ReadySummonCountLight,
	ReadySummonCountDark,
	ReadySummonCountFire,
	ReadySummonCountWater,
	ReadySummonCountEarth,
	ReadySummonCount,

	PlaySummonCountMonster,
	PlaySummonCountDaemon,
	PlaySummonCountCircle,
	PlaySummonCountGimmick,
	PlaySummonCountVoid,
	PlaySummonCountLight,
	PlaySummonCountDark,
	PlaySummonCountFire,
	PlaySummonCountWater,
	PlaySummonCountEarth,
	PlaySummonCount,

	/// <summary>
	/// This kill group ends at Earth and has no unsuffixed total.
	/// </summary>
	TotalKilledCountMonster,
	TotalKilledCountDaemon,
	TotalKilledCountCircle,
	TotalKilledCountGimmick,
	TotalKilledCountVoid,
	TotalKilledCountLight,
	TotalKilledCountDark,
	TotalKilledCountFire,
	TotalKilledCountWater,
	TotalKilledCountEarth,

	TotalRealtimeEvolveCount,

	TotalWallBrokenCount,

	MaxRarity,
	MinRarity,

	CountinueCount,

	SummonOnlyPersonality,
	SummonNoPersonality,

	TotalKilledHelpChara,

	EnemyFrontLine,
	FriendFrontLine,

	KillTime,

	/// <summary>
	/// Max is a sentinel: its value equals the number of members declared before it.
	/// </summary>
	Max
};
