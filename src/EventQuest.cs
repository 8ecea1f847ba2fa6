/*
 * Toggles the event quest panel open or closed through its animator, closes the story panel either
 * way, and brings eventQuest to the front.
 */
using UnityEngine;

public class EventQuest : MonoBehaviour {

    public Animator Story;
    public Animator Event;
    public GameObject eventQuest;
    /// <summary>
    /// This flag is static so StoryQuest and the other quest panels can set it back to 1; a value
    /// of 1 means the next call opens the panel.
    /// </summary>
    public static int click_num = 1;

    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    public void QuestEvent()
    {
      if (click_num == 1)
        {
            Event.SetTrigger("Open");
            Event.ResetTrigger("Close");
            Story.SetTrigger("Close");
            click_num = 0;
            StoryQuest.click_num = 1;
            eventQuest.transform.SetAsLastSibling();
        }
        else
        {
            Event.SetTrigger("Close");
            Event.ResetTrigger("Open");
            Story.SetTrigger("Close");
            click_num = 1;
            StoryQuest.click_num = 1;
            eventQuest.transform.SetAsLastSibling();
        }
    }
}
