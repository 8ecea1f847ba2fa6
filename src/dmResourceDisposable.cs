using System;

/// <summary>
/// dispose pattern for resource class
/// </summary>
public abstract class dmResourceDisposable : IDisposable
{
	bool disposed_;

	/// <summary>
	/// アンマネージドリソース解放処理 (最後に解放)
	/// </summary>
	protected abstract void FreeUnmanagedResource();

	/// <summary>
	/// マネージドリソース解放処理 (最初に解放)
	/// </summary>
	protected abstract void FreeManagedResource();

	protected dmResourceDisposable()
	{
	}

	/// <summary>
	/// The finalizer frees only unmanaged resources, because managed objects may already be
	/// finalized.
	/// </summary>
	~dmResourceDisposable()
	{
		Dispose(false);
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	protected virtual void Dispose(bool isDisposing)
	{
		// Guards against freeing twice when Dispose is called more than once.
		if( disposed_ ) return;

		if( isDisposing ) {
			FreeManagedResource();
		}
		FreeUnmanagedResource();
		
		disposed_ = true;
	}
}
