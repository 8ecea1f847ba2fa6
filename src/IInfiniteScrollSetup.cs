using UnityEngine;

/// <summary>
/// A component beside an InfiniteScroll that fills its items. When the scroll builds its items it
/// calls OnUpdateItem once for each of them (index, item object), then OnPostSetupItems.
/// </summary>
public interface IInfiniteScrollSetup
{
	void OnPostSetupItems();
	void OnUpdateItem(int itemCount, GameObject obj);
}
