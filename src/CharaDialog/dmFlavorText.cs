/*
 * Shows one text panel: Setup stores the text, turning each literal backslash-n pair into a real
 * line break, and the next Update writes it to the label once. That Update also marks the layout
 * for a rebuild so the parent column resizes to fit the new text.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;


namespace CharaDialog
{
	public class dmFlavorText : MonoBehaviour
	{
		[SerializeField] public TextMeshProUGUI FlovorText;


		private string flavor_ = null;
		private bool initialized_ = false;


		/// <summary>
		/// Shorthand that shows the bonus's flavor text.
		/// </summary>
		public void Setup(dmPowerupBonusData bonus)
		{
			Setup(bonus.flavorText);
		}

		public void Setup(string flavorText)
		{
			flavor_ = flavorText.Replace("\\n", "\n");
			initialized_ = false;
		}

		void Update()
		{
			if(!initialized_ && flavor_ != null) {
				initialized_ = true;
				FlovorText.text = flavor_;
				LayoutRebuilder.MarkLayoutForRebuild(gameObject.GetComponent<RectTransform>());
			}
		}
	}
}
