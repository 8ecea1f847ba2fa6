/*
 * Toggles the monster panel. Opening it closes the gimmick panel, calls toggle.SetMode with
 * Monster and brings monsterSET to the front. Closing it calls toggle.UndoMode. It mirrors
 * gimmick, and each resets the other's static flag.
 */
using UnityEngine;

public class monster : MonoBehaviour {

    public Animator gimmick_anim;
    public Animator monster_anim;
    public GameObject monsterSET;
    /// <summary>
    /// This flag is static; gimmick sets it to 1 every time it acts, so the next click here opens
    /// the panel.
    /// </summary>
    public static int click_num = 1;

    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    public void Q_monster_click()
    {
        if (click_num == 1)
        {
            monster_anim.SetTrigger("monster_open");
            monster_anim.ResetTrigger("monster_close");
            gimmick_anim.SetTrigger("gimmick_close");
            click_num = 0;
            gimmick.click_num = 1;
            toggle.SetMode(toggle.Mode.Monster);
            monsterSET.transform.SetAsLastSibling();
        }
        else
        {
            monster_anim.SetTrigger("monster_close");
            monster_anim.ResetTrigger("monster_open");
            // The close branch clears any pending gimmick_close trigger rather than setting it.
            gimmick_anim.ResetTrigger("gimmick_close");
            toggle.UndoMode();
            click_num = 1;
            gimmick.click_num = 1;
        }
    }
}
