/*
 * Loads six rarity sprites from Resources at Start and returns them by rarity, from 1 to 6.
 */
using UnityEngine;

public class dmRarityIconResource : MonoBehaviour
{
	Sprite[] icons;
	public dmRarityIconResource()
	{
		icons = new Sprite[6];
	}

	private void Start()
	{
		for( int i = 0; i < 6; ++i ) {
			// Casting i + 1 through RarityIconIndex and back yields 1 to 6, so slot 0 holds
			// charalist_rarity1.
			RarityIconIndex index = (RarityIconIndex)i + 1;
			icons[i] = Resources.Load<Sprite>("Party/charalist_rarity" + ((int)index).ToString());
		}
	}

	public void Unload()
	{
		for( int i = 0; i < icons.Length; ++i ) {
			Destroy(icons[i]);
			icons[i] = null;
		}
	}

	public Sprite small(int rarity)
	{
		// A rarity outside 1 to 6 returns null, and so does any call before Start or after Unload.
		if( rarity > 0 && rarity <= 6 ) {
			return icons[rarity - 1];
		}
		return null;
	}
}
