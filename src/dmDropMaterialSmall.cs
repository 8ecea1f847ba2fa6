/*
 * A drop-reward cell that hands the icon to a dmItemMaterialSmall on the same GameObject and adds
 * a bonus label. If that component is missing, only the label is set.
 */
using UnityEngine;
using TMPro;

public class dmDropMaterialSmall : MonoBehaviour {

	public TextMeshProUGUI BonusDropNumberText;

	public void Setup(
		dmRewardData reward,
		int bonus,
		dmItemFrameResource frameResource,
		bool unknown,
		bool alreadyAcquire,
		bool visible = true) {

		dmItemMaterialSmall item = GetComponent<dmItemMaterialSmall>();
		if(item != null) {
			item.Setup(reward, frameResource, unknown, alreadyAcquire, visible);
		}

		if(bonus > 0) {
			// A bonus of 3 shows "(+3)"; zero or a negative bonus clears the label.
			BonusDropNumberText.text = "(+" + bonus.ToString() + ")";
		} else {
			BonusDropNumberText.text = string.Empty;
		}

	}

	public void SetOnDetailDialog() {

		dmItemMaterialSmall item = GetComponent<dmItemMaterialSmall>();

		if(item != null) {
			item.SetOnDetailDialog();
		}


	}

}
