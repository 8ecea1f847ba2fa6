/*
 * Bulk-edits the player's characters and master skills. On commit, each checked option (level,
 * active skill level, passive skill level, master skill level) reads its own field and is applied
 * in that order, then control returns to the party edit top. Level and skill edits reach only
 * characters that pass CheckFilter, which uses the type toggles, while master skill edits ignore
 * them. Start shows the highest current level for each type.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;

namespace Party.EditTool
{
public class CharaLevelPanel : MonoBehaviour
{
    public PartyEditPanel PartyEditPanel;
    
    public Toggle DaemonToggle;
    public Toggle MonsterToggle;
    public Toggle GimmickToggle;

    public Text DaemonMaxLevelText;
    public Text MonsterMaxLevelText;
    public Text GimmickMaxLevelText;

    public Toggle LevelToggle;
    public Toggle ActiveToggle;
    public Toggle PassiveToggle;
    public Toggle MasterToggle;

    public InputField ChangeLevelField;
    public InputField ChangeActiveField;
    public InputField ChangePassiveField;
    public InputField ChangeMasterField;

    public Button CommitButton;
    public Button CancelButton;

    void Start()
    {
        DaemonMaxLevelText.text = GetMaxLevel(dmElementData.ElementType.Daemon).ToString();
        MonsterMaxLevelText.text = GetMaxLevel(dmElementData.ElementType.Monster).ToString();
        GimmickMaxLevelText.text = GetMaxLevel(dmElementData.ElementType.Gimmick).ToString();

        ChangeLevelField.text = "1";

        CommitButton.onClick.AddListener(OnClickCommit);
        CancelButton.onClick.AddListener(OnClickCancel);
    }
	
	void Update()
    {
    }

    private void OnClickCommit()
    {
        if(LevelToggle.isOn) ChangeLevel();
        if(ActiveToggle.isOn) ChangeActive();
        if(PassiveToggle.isOn) ChangePassive();
        if(MasterToggle.isOn) ChangeMaster();
        PartyEditPanel.SetToTop();
    }

    private void ChangeMaster()
    {
        int newlevel = 0;
        // Every master skill gets the new level and the total experience the master table gives
        // for it. Input that does not parse changes nothing.
        if(!int.TryParse(ChangeMasterField.text, out newlevel)) return;

        var table = dmParams.MasterSkillExpTable();
        int totalexp = table.level(newlevel).totalexp;

        foreach(var master in dmPlayer.Instance.masterskills)
        {
            master.Value.level = newlevel;
            master.Value.exp = totalexp;
        }
    }

    private void ChangeLevel()
    {
        int newlevel = 0;
        if(!int.TryParse(ChangeLevelField.text, out newlevel)) return;

        foreach(var chara in dmPlayer.Instance.characters.Values)
        {
            if(!CheckFilter(chara)) continue;
            // Experience data is looked up before any element change, using the character's
            // current type.
            dmLevelupExpData data = dmParams.CharaExpTable(chara.elem.type).level(newlevel);

            // Raising a daemon with maten data past its cap also moves it to the matching stage.
            // The first stage from 0 to 3 whose limit reaches the new level selects that stage's
            // element and default cap. Beyond stage 3, it takes stage 4 with the cap set to the
            // new level.
            if(newlevel > chara.maxLevel && chara.elem.type == dmElementData.ElementType.Daemon && chara.elem.daemon.maten != null)
            {
                bool found = false;
                for(int i = 0; i < 4; i++)
                {
                    int lv = dmElementData.CalcBaseLimitLevelFromRarity(chara.elem.type, chara.elem.baseRarity, i);
                    if(newlevel <= lv)
                    {
                        int evono = chara.elem.daemon.maten.matens[i].elementNo;
                        if(chara.elementNo != evono)
                        {
                            chara.SetElement(evono);
                        }

                        chara.SetMaten(i);
                        chara.SetLevel(newlevel);
                        chara.SetDefaultMaxLevel();

                        found = true;
                        break;
                    }
                }
                
                if(!found)
                {
                    int evono = chara.elem.daemon.maten.matens[4].elementNo;
                    if(chara.elementNo != evono)
                    {
                        chara.SetElement(evono);
                    }

                    chara.SetMaten(4);
                    chara.SetMaxLevel(newlevel);
                }
            }

            // Every filtered character ends at the new level with the total experience for that
            // level, whether or not its stage changed.
            chara.SetLevel(newlevel);
            chara.SetExp(data.totalexp);
        }
    }

    private void ChangeActive()
    {
        int newlevel = 0;
        if(!int.TryParse(ChangeActiveField.text, out newlevel)) return;

        foreach(var chara in dmPlayer.Instance.characters.Values)
        {
            if(chara.activeSkill == null) continue;
            if(!CheckFilter(chara)) continue;
            chara.activeSkill.level = newlevel;
            // Passes the character's own skill objects back in after the level edit.
            chara.SetupSkillLevel(chara.activeSkill, chara.passiveSkills);
        }
    }

    private void ChangePassive()
    {
        int newlevel = 0;
        if(!int.TryParse(ChangePassiveField.text, out newlevel)) return;

        foreach(var chara in dmPlayer.Instance.characters.Values)
        {
            // Every passive of a character gets the same new level.
            if(chara.passiveSkillCount == 0) continue;
            if(!CheckFilter(chara)) continue;
            foreach(var passive in chara.passiveSkills)
            {
                passive.level = newlevel;
                chara.SetupSkillLevel(chara.activeSkill, chara.passiveSkills);
            }
        }
    }

    private bool CheckFilter(dmCharacter chara)
    {
        // Boost materials are never changed, whatever the toggles say. Types outside the three
        // cases also return false.
        if(chara.elem.isBoostMaterial)
        {
            return false;
        }

        switch(chara.elem.type)
        {
        case dmElementData.ElementType.Daemon:
            return DaemonToggle.isOn;
        case dmElementData.ElementType.Monster:
            return MonsterToggle.isOn;
        case dmElementData.ElementType.Gimmick:
            return GimmickToggle.isOn;
        }

        return false;
    }

    private void OnClickCancel()
    {
        PartyEditPanel.SetToTop();
    }

    private int GetMaxLevel(dmElementData.ElementType type)
    {
        var query = dmPlayer.Instance.characters.Where(x => x.Value.elem.type == type).Select(x => x.Value.level);
        // The Count check returns 0 for a type with no characters, since Max on an empty sequence
        // throws.
        if(query.Count() == 0) return 0;
        return query.Max();
    }
}

} //namespace Party.EditTool
