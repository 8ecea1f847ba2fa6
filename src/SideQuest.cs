using UnityEngine;

public class SideQuest : MonoBehaviour {

    public Animator Story;
    public Animator Event;
    public Animator Side;
    public Animator Special;
    public GameObject sideQuest;
    /// <summary>
    /// Static so the other quest scripts can reset it. 1 means the next click takes the opening
    /// branch.
    /// </summary>
    public static int click_num = 1;

    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    public void QuestSide()
    {
        // The opening branch opens Side, closes the other three and stores 0 here; the closing
        // branch closes all four and stores 1.
        if (click_num == 1)
        {
            Side.SetTrigger("Open");
            Side.ResetTrigger("Close");
            Event.SetTrigger("Close");
            Story.SetTrigger("Close");
            Special.SetTrigger("Close");
            click_num = 0;
            // Marks the other three panels as closed, so each one takes its opening branch on its
            // next click.
            StoryQuest.click_num = 1;
            EventQuest.click_num = 1;
            SpecialQuest.click_num = 1;
            // Moving it last in sibling order draws this panel above the other quest panels.
            sideQuest.transform.SetAsLastSibling();
        }
        else
        {
            Side.SetTrigger("Close");
            Side.ResetTrigger("Open");
            Event.SetTrigger("Close");
            Story.SetTrigger("Close");
            Special.SetTrigger("Close");
            click_num = 1;
            StoryQuest.click_num = 1;
            EventQuest.click_num = 1;
            SpecialQuest.click_num = 1;
            sideQuest.transform.SetAsLastSibling();

        }
    }
}
