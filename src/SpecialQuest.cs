using UnityEngine;

public class SpecialQuest : MonoBehaviour {

    public Animator Story;
    public Animator Event;
    public Animator Side;
    public Animator Special;
    public GameObject specialQuest;
    /// <summary>
    /// Static so the other quest scripts can reset it. 1 means the next click takes the opening
    /// branch.
    /// </summary>
    public static int click_num = 1;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void QuestSpecial()
    {
        // The opening branch opens Special, closes the other three and stores 0 here; the closing
        // branch closes all four and stores 1.
        if (click_num == 1)
        {
            Special.SetTrigger("Open");
            Special.ResetTrigger("Close");
            Event.SetTrigger("Close");
            Side.SetTrigger("Close");
            Story.SetTrigger("Close");
            click_num = 0;
            // Marks the other three panels as closed, so each one takes its opening branch on its
            // next click.
            SideQuest.click_num = 1;
            EventQuest.click_num = 1;
            StoryQuest.click_num = 1;
            specialQuest.transform.SetAsLastSibling();
        }
        else
        {
            Special.SetTrigger("Close");
            Special.ResetTrigger("Open");
            Event.SetTrigger("Close");
            Side.SetTrigger("Close");
            Story.SetTrigger("Close");
            click_num = 1;
            SideQuest.click_num = 1;
            EventQuest.click_num = 1;
            StoryQuest.click_num = 1;
            specialQuest.transform.SetAsLastSibling();
        }
    }
}
