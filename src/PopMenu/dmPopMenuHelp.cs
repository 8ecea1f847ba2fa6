/*
 * Pop menu button that puts SpriteStudio-tagged objects back to unit scale, opens the configured
 * help URL in a WebViewWindow and closes the menu window.
 */
using UnityEngine;
using UnityEngine.UI;


namespace PopMenu
{
	public class dmPopMenuHelp : MonoBehaviour
	{
		public GameObject window;

		public WebViewWindow webview;

		void Start()
		{
			GetComponent<Button>().onClick.AddListener(OnClick);
		}

		private void OnClick()
		{
			// SpriteStudioObjをもとにもどす
			{
				var objs = GameObject.FindGameObjectsWithTag("SpriteStudio");
				foreach(var o in objs)
				{
					o.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
				}
			}

			WebViewWindow.Open(webview, Config.Get().networkConfig.helpURL);

			{
				var animator = window.GetComponent<Animator>();
				if(animator != null)
				{
					animator.SetTrigger("window_close");
					// The 0.2 s delay gives the close animation time to play before the window is
					// removed.
					Destroy(window, 0.2f);
				}
				else
				{
					Destroy(window);
				}
			}
		}
	}
}
