/// <summary>
/// Spec loader that keeps only timestamps: LoadCache succeeds without setting data, and SaveCache
/// stores no body.
/// </summary>
public class dmLoadSpecNoSaveCache : dmLoadSpec
{
	public dmLoadSpecNoSaveCache(string path) : base(path) {}

	protected override bool LoadCache(string name)
	{
		return true;
	}

	protected override bool SaveCache(string name)
	{
		SetSpecCache(name);
		return true;
	}
}
