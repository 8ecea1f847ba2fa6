namespace Summon
{
	/// <summary>
	/// The screen that owns a summon confirm dialog (the lobby or the result screen): the dialog
	/// asks it whether a button can be used and reads the roster limits for the shortage dialog.
	/// </summary>
	public interface dmSummonController
	{
		/// <summary>
		/// Whether the button of the summon can run now; failureReason tells why not.
		/// </summary>
		bool CanSummon(dmSummonData summon, dmSummonData.ButtonData button, out SummonFailure failureReason);

		/// <summary>
		/// The player's roster expansion data, shown when the roster is full.
		/// </summary>
		dmPlayerExpandData expand { get; }
	}
}
