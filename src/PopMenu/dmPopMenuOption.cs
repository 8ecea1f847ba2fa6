/*
 * Pop menu button that undoes the zero scale dmPopMenu gives SpriteStudio-tagged objects, spawns
 * an option dialog under the object named Canvas and closes the menu window.
 */
using UnityEngine;
using UnityEngine.UI;


namespace PopMenu
{
	public class dmPopMenuOption : MonoBehaviour
	{
		public GameObject window;
		public MyRoom.dmOptionDialog option;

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

			Instantiate<MyRoom.dmOptionDialog>(option, GameObject.Find("Canvas").GetComponent<RectTransform>());

			{
				var animator = window.GetComponent<Animator>();
				if(animator != null)
				{
					animator.SetTrigger("window_close");
					// Destroy waits 0.2 s so the window_close animation can play first.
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
