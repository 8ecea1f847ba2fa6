/*
 * Holds frame, background and unknown-item sprites. Both getters map a rarity above 3 to high
 * rare, exactly 3 to rare, and anything lower, zero and negatives included, to common.
 */
using UnityEngine;

public class dmItemFrameResource : ScriptableObject {

	public Sprite CommonFrameImage;
	public Sprite RareFrameImage;
	public Sprite HighRareFrameImage;

	public Sprite CommonBgImage;
	public Sprite RareBgImage;
	public Sprite HighRareBgImage;

	public Sprite UnknownSmallImage;
	public Sprite UnknownLargeImage;

	public Sprite GetItemFrameSprite(int rarity) {
		if(rarity > 3)
			return HighRareFrameImage;
		else if(rarity == 3)
			return RareFrameImage;

		return CommonFrameImage;
	}

	public Sprite GetItemBgSprite(int rarity) {
		if(rarity > 3)
			return HighRareBgImage;
		else if(rarity == 3)
			return RareBgImage;

		return CommonBgImage;
	}

}
