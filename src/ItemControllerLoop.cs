/*
 * Sets the parent ScrollRect to move without bounds once InfiniteScroll has set up its items, and
 * records that setup has been done.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// ItemControllerLoop.cs
/// </summary>
[RequireComponent(typeof(InfiniteScroll))]
public class ItemControllerLoop : UIBehaviour, IInfiniteScrollSetup
{
    private bool isSetuped;

    public void OnPostSetupItems()
    {
        GetComponentInParent<ScrollRect>().movementType = ScrollRect.MovementType.Unrestricted;

        isSetuped = true;
    }

    public void OnUpdateItem(int itemCount, GameObject obj)
    {
        // Once OnPostSetupItems has run, each call returns here, so only calls made before setup
        // reach the Item.
        if (isSetuped)
        {
            return;
        }

        var item = obj.GetComponentInChildren<Item>();
        item.UpdateItem(itemCount);
    }
}
