/*
 * Turns an InfiniteScroll into a list of at most max items, showing only the objects whose item
 * number lies between 0 and max - 1.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// ItemControllerLimited.cs
/// </summary>
[RequireComponent(typeof(InfiniteScroll))]
public class ItemControllerLimited : UIBehaviour, IInfiniteScrollSetup
{
    [SerializeField, Range(1, 999)] private int max = 30;

    public void OnPostSetupItems()
    {
        var infiniteScroll = GetComponent<InfiniteScroll>();
        infiniteScroll.onUpdateItem.AddListener(OnUpdateItem);

        GetComponentInParent<ScrollRect>().movementType = ScrollRect.MovementType.Elastic;

        // Scrollの大きさを変更して、とりあえず予備のアイテムが後ろに映ることを防ぐ
        var scrollRect         = GetComponent<RectTransform>();
        var scrollRectSizeDelt = scrollRect.sizeDelta;
        // The content height is the height of one item times the item limit: with itemScale 100
        // and the default max of 30, it is 3000.
        scrollRectSizeDelt.y   = infiniteScroll.itemScale * max;
        scrollRect.sizeDelta   = scrollRectSizeDelt;
    }

    public void OnUpdateItem(int itemCount, GameObject obj)
    {
        // Objects for negative numbers or numbers from max upward are hidden instead of updated,
        // so at most max items are shown.
        if (itemCount < 0 || itemCount >= max)
        {
            obj.SetActive(false);
        }
        else
        {
            obj.SetActive(true);
            var item = obj.GetComponentInChildren<Item>();
            item.UpdateItem(itemCount);
        }
    }
}
