/*
 * A quest button that adds the quest's name and caption to the base button setup.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;


namespace Ready
{
	public class dmQuestNormalButton : dmQuestButton
	{
		public TextMeshProUGUI TitleText;
		public TextMeshProUGUI CaptionText;
		
		protected override void Initialize()
		{
			base.Initialize();
			TitleText.text = spec.name;
			CaptionText.text = spec.caption;
		}

	}
}
