/*
 * On click, finds the tab_back panel and the story quest list under the Canvas by name, and
 * reactivates both.
 */
using UnityEngine;
using UnityEngine.UI;

public class window_controll : MonoBehaviour
{

    public void OnClick()
    {
        GameObject canvas = GameObject.Find("Canvas");
        GameObject window_back = canvas.transform.Find("tab_back").gameObject;
        GameObject Default_window = canvas.transform.Find("2001_storyquest_list").gameObject;

        // Turning an active object off and then on runs its OnDisable and then OnEnable again.
        window_back.SetActive(false);
        window_back.SetActive(true);
        Default_window.SetActive(false);
        Default_window.SetActive(true);

    }

}
