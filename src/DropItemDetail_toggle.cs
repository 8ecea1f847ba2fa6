/*
 * Alternates two pairs of animators between two trigger patterns on each Quest_toggleSwitch call:
 * the item and detail animators, and their window animators. click_num records which pattern runs
 * next.
 */
using UnityEngine;

public class DropItemDetail_toggle : MonoBehaviour {

    public Animator Drop,Detail;
    public Animator windowDrop,windowDetail;
    public GameObject Btn;
    /// <summary>
    /// A value of 1 selects the first branch, and it is set back to 1 whenever the component is
    /// enabled.
    /// </summary>
    private int click_num = 1;
    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    void OnEnable()
    {
        click_num = 1;
    }

    public void Quest_toggleSwitch()
    {
        // A trigger that is set and then reset at once is cleared before the animator can read it,
        // so only the Drop-side triggers stay pending here.
        if (click_num == 1)
        {
            Drop.SetTrigger("DropItemON");
            Detail.SetTrigger("DetailON");
            Detail.ResetTrigger("DetailON");
            windowDrop.SetTrigger("wDropItemON");
            windowDetail.SetTrigger("wDetailON");
            windowDetail.ResetTrigger("wDetailON");
            click_num = 0;
        }
        else
        {
            // This mirrors the first branch: only the Detail-side triggers stay pending.
            Drop.SetTrigger("DropItemON");
            Drop.ResetTrigger("DropItemON");
            Detail.SetTrigger("DetailON");
            windowDrop.SetTrigger("wDropItemON");
            windowDrop.ResetTrigger("wDropItemON");
            windowDetail.SetTrigger("wDetailON");
            click_num = 1;
        }
    }

}
