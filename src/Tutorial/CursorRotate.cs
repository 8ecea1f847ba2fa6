namespace Tutorial
{
	/// <summary>
	/// The direction the tutorial cursor points in (see dmTutorialWindow.CalcCursorRotate).
	/// </summary>
	public enum CursorRotate
	{
		LeftUp,
		LeftDown,
		RightDown,
		RightUp,
	}
}
