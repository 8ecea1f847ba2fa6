namespace Training
{
	/// <summary>
	/// Outcome of a training as the training screens show it. Success and GreatSuccess have the
	/// values of Api.Training.Character.Result; FlipFlop is any other outcome, shown with no
	/// result text.
	/// </summary>
	public enum Result
	{
		Success = 0,		// 通常成功
		GreatSuccess = 1,	// 大成功
		FlipFlop = 2,
	}
}
