using UnityEngine;

public class ToggleQuest : MonoBehaviour {

    public Animator Story;
    public Animator Event;
    public Animator Side;
    public Animator Special;
    public GameObject storyQuest;
    public GameObject eventQuest;
    public GameObject sideQuest;
    public GameObject specialQuest;
    /// <summary>
    /// This flag is per instance, unlike the panels' static flags. The branches differ only in
    /// whether Event opens or closes, and in this flag.
    /// </summary>
    private int click_num = 1;
    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    public void Quest_toggleSwitch()
    {
        if (click_num == 1)
        {
            
            // Open is set on Event and its Close trigger is cleared, so only Open is pending when
            // the animator next evaluates its transitions.
            Event.SetTrigger("Open");
            Event.ResetTrigger("Close");
            click_num = 0;
           
            // The other three panels close, and their static flags go back to 1 so each reopens on
            // its next click.
            Side.SetTrigger("Close");
            Side.ResetTrigger("Open");
            SideQuest.click_num = 1;
            Story.SetTrigger("Close");
            Story.ResetTrigger("Open");
            StoryQuest.click_num = 1;
            Special.SetTrigger("Close");
            Special.ResetTrigger("Open");
            SpecialQuest.click_num = 1;
        }
        else
        {
            Event.SetTrigger("Close");
            Event.ResetTrigger("Open");
            click_num = 1;

            Side.SetTrigger("Close");
            Side.ResetTrigger("Open");
            SideQuest.click_num = 1;
            Story.SetTrigger("Close");
            Story.ResetTrigger("Open");
            StoryQuest.click_num = 1;
            Special.SetTrigger("Close");
            Special.ResetTrigger("Open");
            SpecialQuest.click_num = 1;
        }
    }

}
