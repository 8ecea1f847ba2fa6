/*
 * A toggleable character entry. Setup fills the name, number and level texts and clears the flag,
 * and each click flips selected and swaps between the on and off sprites.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Party.EditTool
{
public class CharaDelItem : MonoBehaviour
{
    public Text NameText;
    public Text LevelText;

    public Sprite OnSprite;
    public Sprite OffSprite;

    private Image image_;

    private dmCharacter chara_;
    public dmCharacter chara { get { return chara_; } }

    private bool select_;
    public bool selected { get { return select_; } }

    public void Setup(dmCharacter chara)
    {
        // Builds text such as "Lv:12, A:3, P:2". The A and P parts appear only when those skills
        // exist, and P reports only the first passive.
        string skilltext = "Lv:" + chara.level.ToString();
        if(chara.activeSkill != null)
        {
            skilltext += ", A:" + chara.activeSkill.level.ToString();
        }

        if(chara.passiveSkillCount > 0)
        {
            skilltext += ", P:" + chara.passiveSkill(0).level.ToString();
        }

        NameText.text = chara.name + "(" + chara.characterNo.ToString() + ")";
        LevelText.text = skilltext;

        chara_ = chara;
        select_ = false;
    }

    void Start()
    {
        GetComponent<Button>().onClick.AddListener(OnClick);
        image_ = GetComponent<Image>();
        image_.sprite = OffSprite;
    }

    public void OnClick()
    {
        select_ = !select_;
        image_.sprite = select_ ? OnSprite : OffSprite;
    }
}

} //namespace Party.EditTool
