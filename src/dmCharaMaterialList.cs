/*
 * Shows a character's icon and its division icon in two UI images. Setup with a character either
 * loads at once or parks the character for Start or OnEnable. Load fetches the icon texture and
 * passes it, with the division sprite, to the texture-and-sprite Setup.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;


public class dmCharaMaterialList : MonoBehaviour {

	public Image CharaImage;

	public Image DivisionImage;

	public void Setup(Texture2D chara, Sprite div) {

		// The sprite covers the whole texture, with its pivot at the bottom-left corner.
		CharaImage.sprite = Sprite.Create(
			chara,
			new Rect(0.0f, 0.0f, chara.width, chara.height),
			Vector2.zero);
		DivisionImage.sprite = div;
					

		return;
	}

	private bool started = false;
	private dmCharacter loadchara = null;

	public void Setup(dmCharacter chara)
	{
		// Before Start, or while inactive, only the last character passed is kept; Start or the
		// next enable loads it once.
		if (started && gameObject.activeInHierarchy) 
			StartCoroutine (Load (chara));
		else
			loadchara = chara;
		return;
	}

	public IEnumerator Load(dmCharacter chara) {

		yield return dmBundleManager.Get().LoadAsset<Texture2D>(
			"chara/",
			chara.icon_bundle_path,
			chara.icon_asset_path,
			(Texture2D t, bool r, string m) => {

				// If the load yields no texture, both images keep what they showed before.
				if(t != null) {
					Setup(t, dmDivisionData.GetIconSprite(chara.elem.division));
				}

		});

		yield break;
	}

	void Start() {
		started = true;

		if (loadchara != null) {
			StartCoroutine (Load (loadchara));
			loadchara = null;
		}
	}

	void OnEnable() {
		if (started && loadchara != null) {
			StartCoroutine (Load (loadchara));
			loadchara = null;
		}
	}

}
