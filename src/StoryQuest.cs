/*
 * Toggles the story quest panel open or closed through its animator, closes the event panel either
 * way, and moves the eventQuest object to the end of its siblings.
 */
using UnityEngine;

public class StoryQuest : MonoBehaviour {

    public Animator Story;
    public Animator Event;
    public GameObject eventQuest;
    /// <summary>
    /// This flag is static and shared: EventQuest and the other quest panels set it back to 1, and
    /// 1 means the next call opens the panel.
    /// </summary>
    public static int click_num = 1;

    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    public void QuestStory()
    {
      if (click_num == 1)
        {
            Story.SetTrigger("Open");
            Story.ResetTrigger("Close");
            Event.SetTrigger("Close");
            click_num = 0;
            EventQuest.click_num = 1;
            eventQuest.transform.SetAsLastSibling();
        }
        else
        {
            Story.SetTrigger("Close");
            Story.ResetTrigger("Open");
            Event.SetTrigger("Close");
            click_num = 1;
            EventQuest.click_num = 1;
            eventQuest.transform.SetAsLastSibling();
        }
    }
}
