/*
 * Opens the window and sets the force-display flag when the tutorial manager reports forced
 * display, returning whether it opened.
 */
using UnityEngine;

namespace Tutorial{

public class dmTutoriwlWindowForceDisplay : MonoBehaviour{

	public dmTutorialWindow window;
	public bool Check(){

		if (dmTutorialManager.Instance.isForceDisplayTutorialWindow(null)){

			dmTutorialManager.Instance.SetForceDisplayTutorialWindow(null, true);

			//ウィンドウを開く

			window.Open();
			return true;
		}
		return false;
	}
}
}
