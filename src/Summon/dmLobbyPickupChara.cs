/*
 * Shows one pickup entry: its name, a background and one star object per rarity point. Given no
 * data, it hides all three.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Summon {
	public class dmLobbyPickupChara : MonoBehaviour {
        public TextMeshProUGUI NameText;
        public RectTransform RareStarts;
        public GameObject RareStarPrefab;
        public GameObject BgImage;

		public void Setup(dmElementData spec) {
            if(spec == null) {
                NameText.gameObject.SetActive(false);
                RareStarts.gameObject.SetActive(false);
                BgImage.SetActive(false);
                return;
            }

           NameText.gameObject.SetActive(true);
           RareStarts.gameObject.SetActive(true);
           BgImage.SetActive(true);
           NameText.text = spec.name;
            // The two loops grow or shrink the star children to exactly spec.rarity. For example,
            // with 5 stars and rarity 3, the first loop adds none and the second destroys children
            // 4 and 3.
            for(int i=RareStarts.childCount; i<spec.rarity; i++) {
                GameObject obj = Instantiate(RareStarPrefab, RareStarts);
            }
            for(int i=RareStarts.childCount-1; i>=spec.rarity; i--) {
                Destroy(RareStarts.GetChild(i).gameObject);
            }
		}
	}

}
