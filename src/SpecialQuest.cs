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
        // Both branches close Event, Side and Special and store 0 here; they differ only in the
        // Story triggers.
        if (click_num == 1)
        {
            Story.SetTrigger("Open");
            Story.ResetTrigger("Close");
            Event.SetTrigger("Close");
            Side.SetTrigger("Close");
            Special.SetTrigger("Close");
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
            Story.SetTrigger("Close");
            Story.ResetTrigger("Open");
            Event.SetTrigger("Close");
            Side.SetTrigger("Close");
            Special.SetTrigger("Close");
            click_num = 0;
            SideQuest.click_num = 1;
            EventQuest.click_num = 1;
            StoryQuest.click_num = 1;
            specialQuest.transform.SetAsLastSibling();
        }
    }
}
