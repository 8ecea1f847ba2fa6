namespace Summon
{
	/// <summary>
	/// Why a summon button cannot be used, reported by dmSummonController.CanSummon.
	/// </summary>
	public enum SummonFailure
	{
		/// <summary>No failure: the summon can run.</summary>
		None,
		/// <summary>The character roster is full (dmPlayer.CheckLimitOver).</summary>
		CardLimit,
		/// <summary>A once-a-day button that has already run today.</summary>
		OnlyOnceDay,
		/// <summary>A once-only button that has already run.</summary>
		OnlyOnce,
		/// <summary>Not enough paid stones for a pay-only button.</summary>
		PayStoneShortage,
		/// <summary>Not enough stones (item no 10).</summary>
		StoneShortage,
		/// <summary>Not enough of the summon item.</summary>
		ItemShortage,
	}
}
