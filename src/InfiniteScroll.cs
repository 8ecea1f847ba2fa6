using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// An endless list on the content of a ScrollRect. A fixed number of copies of the template item
/// are laid out one under another; when the content scrolls one item height, the item that left
/// the view at one end is moved to the other end and given the next index through onUpdateItem.
/// Indices go on without end in both directions (negative before the start), so a listener maps
/// them onto its data (wrapping, hiding, ...).
/// The components beside it that implement IInfiniteScrollSetup fill the first items and are told
/// when the items have been built.
/// </summary>
public class InfiniteScroll : UIBehaviour
{
	[System.Serializable]
	public class OnItemPositionChange : UnityEvent<int, GameObject> { }

	/// <summary>
	/// The template of an item, a child of this object; it is hidden once the copies are made.
	/// </summary>
	[SerializeField]
	private RectTransform itemBase;

	/// <summary>
	/// How many copies of the template are made.
	/// </summary>
	[SerializeField, Range(1, 30)]
	private int instantiateItemCount = 9;

	/// <summary>
	/// Called with (index, item object) whenever an item is shown at an index.
	/// </summary>
	public OnItemPositionChange onUpdateItem = new OnItemPositionChange();

	/// <summary>
	/// The item objects, in order from the one at firstIndex.
	/// </summary>
	[System.NonSerialized]
	public LinkedList<RectTransform> itemList = new LinkedList<RectTransform>();

	// Index shown by the first item of itemList.
	private int firstIndex = 0;
	// Position of the template: item n is placed at origin + n * itemScale downwards.
	private Vector2 origin;
	private bool built = false;

	/// <summary>
	/// Height of one item (the template's height).
	/// </summary>
	public float itemScale
	{
		get
		{
			if (itemBase == null)
			{
				return 0f;
			}
			return itemBase.rect.height;
		}
	}

	private RectTransform content
	{
		get { return GetComponent<RectTransform>(); }
	}

	protected override void Start()
	{
		base.Start();
		if (!built)
		{
			Setup();
		}
	}

	/// <summary>
	/// Builds the items on the first call; every call puts them back at indices 0, 1, ... for the
	/// current content position and shows each through onUpdateItem.
	/// </summary>
	public void Setup()
	{
		if (itemBase == null)
		{
			Debug.LogWarning("InfiniteScroll: no item template on " + name);
			return;
		}

		bool first = !built;
		if (first)
		{
			origin = itemBase.anchoredPosition;
			for (int i = 0; i < instantiateItemCount; i++)
			{
				RectTransform item = Instantiate(itemBase, transform, false);
				item.gameObject.SetActive(true);
				itemList.AddLast(item);
			}
			itemBase.gameObject.SetActive(false);
			built = true;
		}

		firstIndex = FirstVisibleIndex();
		List<IInfiniteScrollSetup> setups = first ? FindSetups() : null;
		int index = firstIndex;
		foreach (RectTransform item in itemList)
		{
			Place(item, index);
			if (first)
			{
				foreach (IInfiniteScrollSetup setup in setups)
				{
					setup.OnUpdateItem(index, item.gameObject);
				}
			}
			onUpdateItem.Invoke(index, item.gameObject);
			index++;
		}

		if (first)
		{
			foreach (IInfiniteScrollSetup setup in setups)
			{
				setup.OnPostSetupItems();
			}
		}
	}

	private void Update()
	{
		if (!built || itemList.Count == 0 || itemScale <= 0f)
		{
			return;
		}

		int target = FirstVisibleIndex();
		// Scrolled forward: the first item goes to the end with the next index.
		while (firstIndex < target)
		{
			RectTransform item = itemList.First.Value;
			itemList.RemoveFirst();
			itemList.AddLast(item);
			int index = firstIndex + itemList.Count;
			firstIndex++;
			Place(item, index);
			onUpdateItem.Invoke(index, item.gameObject);
		}
		// Scrolled back: the last item goes to the front with the previous index.
		while (firstIndex > target)
		{
			RectTransform item = itemList.Last.Value;
			itemList.RemoveLast();
			itemList.AddFirst(item);
			firstIndex--;
			Place(item, firstIndex);
			onUpdateItem.Invoke(firstIndex, item.gameObject);
		}
	}

	// Index of the item at the start of the view for the content's current position.
	private int FirstVisibleIndex()
	{
		float scale = itemScale;
		if (scale <= 0f)
		{
			return 0;
		}
		Vector2 pos = content.anchoredPosition;
		// Scrolling on moves the content up (+y).
		return Mathf.FloorToInt(pos.y / scale);
	}

	private void Place(RectTransform item, int index)
	{
		float offset = itemScale * index;
		item.anchoredPosition = new Vector2(origin.x, origin.y - offset);
	}

	private List<IInfiniteScrollSetup> FindSetups()
	{
		var setups = new List<IInfiniteScrollSetup>();
		foreach (Component c in GetComponents<Component>())
		{
			var setup = c as IInfiniteScrollSetup;
			if (setup != null)
			{
				setups.Add(setup);
			}
		}
		return setups;
	}
}
