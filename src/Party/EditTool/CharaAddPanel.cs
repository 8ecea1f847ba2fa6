/*
 * Builds a test character for the player from a chosen element. The type tabs set elemtype and
 * rebuild the list through SetupElems, which clones a hidden template item for each matching
 * element and wires its click to OnClickElemType. That handler stores spec_ and refreshes the
 * preview through UpdateSpec. OnClickAdd reads the three level fields, derives the limit break
 * stage for daemons and adds the character under the next free number. Messages go through
 * UpdateExplain and clear after two seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Linq;

namespace Party.EditTool
{
public class CharaAddPanel : MonoBehaviour {
    public PartyEditPanel PartyEditPanel; 

    public Button DaemonTab;
    public Button MonsterTab;
    public Button GimmickTab;

    public ScrollRect ElemListView;
    public RectTransform ElemListContent;
    public CharaAddItem ElemListItem;

    public Text ElemNameText;
    public InputField LevelField;

    public Text SpecText;

    public Text ActiveNameText;
    public InputField ActiveLevelField;

    public Text PassiveNameText;
    public InputField PassiveLevelField;

    public Text ExplainText;

    public Button AddButton;
    public Button BackButton;

    /// <summary>
    /// Handle of the running message-clearing coroutine, kept so that a newer message can cancel
    /// it.
    /// </summary>
    private Coroutine explainroutine;
    
    private dmElementData.ElementType elemtype = dmElementData.ElementType.Daemon;
    /// <summary>
    /// Element chosen in the list. It is null until an item is clicked and is reset on every list
    /// rebuild.
    /// </summary>
    private dmElementData spec_;

    void Start()
    {
        // The template is renamed so SetupElems can recognise and spare it, and hidden so clones
        // start inactive until Setup has run.
        ElemListItem.name = "ElemListItemPrefab";
        ElemListItem.gameObject.SetActive(false);

        DaemonTab.onClick.AddListener(OnClickDaemon);
        MonsterTab.onClick.AddListener(OnClickMonster);
        GimmickTab.onClick.AddListener(OnClickGimmick);

        AddButton.onClick.AddListener(OnClickAdd);
        BackButton.onClick.AddListener(OnClickBack);

        LevelField.text = "1";
        ActiveLevelField.text = "1";
        PassiveLevelField.text = "1";

        SetupElems();
    }

    private void SetupElems()
    {
        // Removes every earlier clone but keeps the template, which is recognised only by the name
        // given to it in Start.
        for(int i = ElemListContent.transform.childCount - 1; i >= 0; i--)
        {
            GameObject obj = ElemListContent.transform.GetChild(i).gameObject;
            if(obj.name != "ElemListItemPrefab")
            {
                GameObject.Destroy(obj);
            }
        }

        LazyElemData lazy = dmElementDataSet.Get().lazyData();
        if(lazy != null)
        {
            var elems = lazy.elemset.Select(itr => dmElementDataSet.Get().Find(itr.Key));
            foreach(var elem in elems)
            {
                if(elem.type != elemtype) continue;
                // Only elements that are their own evolution base pass this filter. Daemons with
                // maten data must also be the maten base, so each line appears once.
                if(elem.no != elem.realtimeEvolveBaseSpec.no) continue;
                if(elem.type == dmElementData.ElementType.Daemon && elem.daemon != null && elem.daemon.maten != null && elem.no != elem.daemon.maten.baseElementNo) continue;
                var item = Instantiate(ElemListItem, ElemListContent);
                item.Setup(elem);
                item.SetOnCall(OnClickElemType);
                item.gameObject.SetActive(true);
            }
        }

        // A rebuild drops the previous selection, so the preview is blanked.
        spec_ = null;
        UpdateSpec();

        // Invoke calls ScrollTop by its name after 0.1 seconds, so renaming that method stops the
        // scroll without any compile error.
        Invoke("ScrollTop", 0.1f);
    }

    private void OnClickElemType(dmElementData spec)
    {
        spec_ = spec;
        UpdateSpec();
    }

    private void OnClickDaemon()
    {
        elemtype = dmElementData.ElementType.Daemon;
        SetupElems();
    }

    private void OnClickMonster()
    {
        elemtype = dmElementData.ElementType.Monster;
        SetupElems();
    }

    private void OnClickGimmick()
    {
        elemtype = dmElementData.ElementType.Gimmick;
        SetupElems();
    }

    private void OnClickAdd()
    {
        if(spec_ == null)
        {
            UpdateExplain("種族の指定がされていません");
            return;
        }

        int level = 1;
        int alevel = 1;
        int plevel = 1;
        List<int> passives = new List<int>();

        // If any field is not an integer, or a skill level falls outside 1 to 10, the method ends
        // with no character made and no message.
        if(!int.TryParse(LevelField.text, out level)) return;
        if(!int.TryParse(ActiveLevelField.text, out alevel)) return;
        if(!int.TryParse(PassiveLevelField.text, out plevel)) return;

        if(alevel < 1 || alevel > 10) return;
        if(plevel < 1 || plevel > 10) return;

        passives.Add(plevel);

        int maxLevel = 0;
        int breakCount = 0;
        // For daemons, breakCount is the first stage i from 0 to 3 whose limit reaches the level,
        // and maxLevel is that limit. For example, with limits 20 and 40, level 30 gives 1 and 40.
        // Above stage 3 the result is 4, with max equal to the level. Other types keep 0 for both.
        if(spec_.type == dmElementData.ElementType.Daemon)
        {
            bool found = false;
            for(int i = 0; i < 4; i++)
            {
                maxLevel = dmElementData.CalcBaseLimitLevelFromRarity(dmElementData.ElementType.Daemon, spec_.baseRarity, i);
                if(level <= maxLevel)
                {
                    breakCount = i;
                    found = true;
                    break;
                }
            }

            if(!found)
            {
                breakCount = 4;
                maxLevel = level;
            }
        }

        // The experience passed in is the total needed for the chosen level in this type's table.
        dmLevelupExpData data = dmParams.CharaExpTable(spec_.type).level(level);
        var chara = dmCharacter.Create(
            NewCharaNo(),
            spec_.no,
            data.totalexp,
            level,
            maxLevel,
            0,
            0,
            breakCount,
            false,
            false,
            false);

        chara.SetupSkillLevel(alevel, passives);

        dmPlayer.Instance.characters.Add(chara.characterNo, chara);

        UpdateExplain(spec_.name + "の作成に成功しました");
    }

    private void OnClickBack()
    {
        PartyEditPanel.SetToTop();
    }

    private void UpdateSpec()
    {
        // The preview takes its level from LevelField, falling back to 1, and refreshes only on
        // selection or rebuild, not when that field is edited.
        if(spec_ != null)
        {
            int level = 1;
            if(!int.TryParse(LevelField.text, out level))
            {
                level = 1;
            }

            ElemNameText.text = spec_.name;
            SpecText.text = "HP:" + spec_.CalcMaxHp(level).ToString() + ", ATK:" + spec_.CalcAtk(level).ToString();

            if(spec_.activeSkill != null)
            {
                ActiveLevelField.gameObject.SetActive(true);
                ActiveNameText.gameObject.SetActive(true);
                ActiveNameText.text = spec_.activeSkill.name;
            }
            else
            {
                ActiveLevelField.gameObject.SetActive(false);
                ActiveNameText.gameObject.SetActive(false);
            }

            if(spec_.passiveSkills != null && spec_.passiveSkills.Count > 0)
            {
                PassiveLevelField.gameObject.SetActive(true);
                PassiveNameText.gameObject.SetActive(true);
                PassiveNameText.text = spec_.passiveSkills[0].name;
            }
            else
            {
                PassiveLevelField.gameObject.SetActive(false);
                PassiveNameText.gameObject.SetActive(false);
            }
        }
        else
        {
            ElemNameText.text = string.Empty;
            SpecText.text = string.Empty;
            ActiveLevelField.gameObject.SetActive(false);
            ActiveNameText.gameObject.SetActive(false);
            PassiveLevelField.gameObject.SetActive(false);
            PassiveNameText.gameObject.SetActive(false);
            Debug.Log("UpdateSpec => SPEC IS NULL");
        }
    }

    private void UpdateExplain(string message)
    {
        // Stopping the earlier timer keeps it from blanking this newer message before its own two
        // seconds pass.
        if(explainroutine != null)
        {
            StopCoroutine(explainroutine);
        }

        ExplainText.text = message;
        explainroutine = StartCoroutine(WriteExplain());
    }

    private IEnumerator WriteExplain()
    {
        yield return new WaitForSeconds(2.0f);
        ExplainText.text = string.Empty;
    }

    private void ScrollTop()
    {
        ElemListView.verticalNormalizedPosition = 1;
    }

    private void ScrollBottom()
    {
        ElemListView.verticalNormalizedPosition = 0;
    }

    /// <summary>
    /// Returns one above the largest character key, or 1 when the player has none. Keys 3 and 7
    /// give 8.
    /// </summary>
    private long NewCharaNo()
    {
        long no = 0;
        foreach(var itr in dmPlayer.Instance.characters)
        {
            if(no < itr.Key)
            {
                no = itr.Key;
            }
        }

        return no + 1;
    }
}

} //namespace Party.EditTool
