/*
 * A list entry showing a character's name, level and skills. A click passes the entry itself to
 * the callback given to Setup, but only when both character and callback are set.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Party.EditTool
{
public class CharaListItem : MonoBehaviour
{
    public Text NameText;
    public Text LevelText;
    public Text SkillText;

    private dmCharacter chara_;
    public dmCharacter chara { get { return chara_; } }

    private System.Action<CharaListItem> call_;

    public void Setup(dmCharacter chara, System.Action<CharaListItem> call)
    {
        chara_ = chara;
        call_ = call;
        NameText.text = chara.name;
        LevelText.text = "Lv " + chara.level.ToString();
        SkillText.text = GetSkillText();
    }

    void Start()
    {
        GetComponent<Button>().onClick.AddListener(OnClick);
    }

    private void OnClick()
    {
        if(chara_ != null && call_ != null)
        {
            call_(this);
        }
    }

    private string GetSkillText()
    {
        // Lists the active skill first, then each passive, as name(level) joined by commas. For
        // example, Fire(3) with passive Guard(2) gives "Fire(3),Guard(2)", and with no active
        // skill no leading comma is added.
        string text = string.Empty;

        if(chara_.activeSkill != null)
        {
            text += chara_.activeSkill.name + "(" + chara_.activeSkill.level.ToString() + ")";
        }

        if(chara_.passiveSkillCount > 0)
        {
            foreach(var itr in chara_.passiveSkills)
            {
                if(text != string.Empty)
                {
                    text += ",";
                }
                
                text += itr.name + "(" + itr.level.ToString() + ")";
            }
        }

        return text;
    }
}

} //namespace Party.EditTool
