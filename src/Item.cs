using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of an InfiniteScroll list driven by the ItemController* components: shows the index it
/// is given in its label (a Text in its children when none is set).
/// </summary>
public class Item : MonoBehaviour
{
	[SerializeField]
	private Text label;

	public void UpdateItem(int count)
	{
		if (label == null)
		{
			label = GetComponentInChildren<Text>();
		}
		if (label != null)
		{
			label.text = count.ToString();
		}
	}
}
