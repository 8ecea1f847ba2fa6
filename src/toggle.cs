/*
 * Flips the UI between the Majin and Masterskill panels on each click, firing the matching
 * animator triggers and closing the gimmick and monster panels. The static mode records the active
 * view, and SetMode keeps the last Majin or Masterskill mode so UndoMode can return to it.
 */
using UnityEngine;

public class toggle : MonoBehaviour
{

    public Animator toggle_anim;
    public Animator majin_masterskill_anim;
    public Animator gimmick_anim;
    public Animator monster_anim;

    public GameObject majin;
    public GameObject masterskill;

    public enum Mode
    {
        Majin,
        Masterskill,
        Monster,
        Gimmick
    }

    static public Mode mode = Mode.Majin;
    /// <summary>
    /// Holds only Majin or Masterskill. For example, going Majin to Monster to Gimmick leaves prev
    /// as Majin, so UndoMode returns to Majin.
    /// </summary>
    static private Mode prev;
    /// <summary>
    /// A value of 1 means the next click shows Masterskill; 0 means it returns to Majin.
    /// </summary>
    private int click_num = 1;

    static public void SetMode(Mode newmode)
    {
        if(mode == Mode.Majin || mode == Mode.Masterskill){
            prev = mode;
        }

        mode = newmode;
    }

    static public void UndoMode()
    {
        mode = prev;
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void Q_toggle_click()
    {
        if(click_num == 1)
        {
            toggle_anim.SetTrigger("majin_masterskill");
            majin_masterskill_anim.SetTrigger("majin_masterskill");
            click_num = 0;

            // Moving the panel last among its siblings draws it on top of them.
            masterskill.transform.SetAsLastSibling();

            gimmick_anim.SetTrigger("gimmick_close");
            // Clearing the pending open trigger stops it from firing after the close.
            gimmick_anim.ResetTrigger("gimmick_open");
            gimmick.click_num = 1;

            monster_anim.SetTrigger("monster_close");
            monster_anim.ResetTrigger("monster_open");
            monster.click_num = 1;

            SetMode(Mode.Masterskill);

            foreach (var particle in GameObject.FindGameObjectsWithTag("SpriteStudio"))
            {
                // A zero scale hides every object tagged SpriteStudio while Masterskill is shown;
                // the else branch restores a scale of 1.
                particle.transform.localScale = new Vector3(0f, 0f, 0f);
            }
        }
        else
        {
            toggle_anim.SetTrigger("masterskill_majin");
            majin_masterskill_anim.SetTrigger("masterskill_majin");
            click_num = 1;

            majin.transform.SetAsLastSibling();

            gimmick_anim.SetTrigger("gimmick_close");
            gimmick_anim.ResetTrigger("gimmick_open");
            gimmick.click_num = 1;

            monster_anim.SetTrigger("monster_close");
            monster_anim.ResetTrigger("monster_open");
            monster.click_num = 1;

            SetMode(Mode.Majin);

            foreach (var particle in GameObject.FindGameObjectsWithTag("SpriteStudio"))
            {
                particle.transform.localScale = new Vector3(1f, 1f, 1f);
            }
        }
    }
}
