/*
 * Tints the child TextMeshPro label light yellow when OnFilterChange gets true and white
 * otherwise, looking the label up lazily if Start has not run yet.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using TMPro;


namespace Party
{
	public class dmCharaListFilterButton : MonoBehaviour
	{
		private TextMeshProUGUI Text;

		// Start is called before the first frame update
		void Start()
		{
			Text = GetComponentInChildren<TextMeshProUGUI>();
		}

		public void OnFilterChange( bool isChange )
		{
			if( !Text )
			{
				Text = GetComponentInChildren<TextMeshProUGUI>();
			}

			Text.color = ( isChange ? new Color( 1f, 1f, 0.5f ) : new Color( 1f, 1f, 1f ) );
		}
	}
}
