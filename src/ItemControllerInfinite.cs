/*
 * Wires an InfiniteScroll so that each recycled item object is refreshed with its item number, and
 * lets the parent ScrollRect move without bounds.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// ItemControllerInfinite.cs
/// </summary>
[RequireComponent(typeof(InfiniteScroll))]
public class ItemControllerInfinite : UIBehaviour, IInfiniteScrollSetup
{
    public void OnPostSetupItems()
    {
        GetComponent<InfiniteScroll>().onUpdateItem.AddListener(OnUpdateItem);

        // Unrestricted movement lets the list scroll past either end without any limit.
        GetComponentInParent<ScrollRect>().movementType = ScrollRect.MovementType.Unrestricted;
    }

    public void OnUpdateItem(int itemCount, GameObject obj)
    {
        var item = obj.GetComponentInChildren<Item>();
        item.UpdateItem(itemCount);
    }
}
