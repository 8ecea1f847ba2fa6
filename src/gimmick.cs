/*
 * Toggles the gimmick panel. Opening it closes the monster panel, calls toggle.SetMode with
 * Gimmick and brings gimmickSET to the front. Closing it calls toggle.UndoMode. It works as a pair
 * with monster, and each resets the other's static flag.
 */
using UnityEngine;

public class gimmick : MonoBehaviour {

    public Animator gimmick_anim;
    public Animator monster_anim;
    public GameObject gimmickSET;
    /// <summary>
    /// This flag is static; monster sets it to 1 every time it acts, so the next click here opens
    /// the panel.
    /// </summary>
    public static int click_num = 1;

    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    public void Q_gimmick_click()
    {
        if (click_num == 1)
        {
            gimmick_anim.SetTrigger("gimmick_open");
            gimmick_anim.ResetTrigger("gimmick_close");
            monster_anim.SetTrigger("monster_close");
            click_num = 0;
            monster.click_num = 1;
            toggle.SetMode(toggle.Mode.Gimmick);
            gimmickSET.transform.SetAsLastSibling();

        }
        else
        {
            gimmick_anim.SetTrigger("gimmick_close");
            gimmick_anim.ResetTrigger("gimmick_open");
            // The close branch clears any pending monster_close trigger rather than setting it.
            monster_anim.ResetTrigger("monster_close");
            click_num = 1;
            toggle.UndoMode();
            monster.click_num = 1;
        }
    }
}
