namespace Tutorial
{
	/// <summary>
	/// The summon panel a quest tutorial opens with (dmQuestTutorialData.initializePanel); the
	/// spec gives it by name or by number, in the order of Quest.dmQuest.SummonType.
	/// </summary>
	public enum Panel
	{
		Daemon,
		Monster,
		Gimmick,
		MasterSkill,
	}
}
