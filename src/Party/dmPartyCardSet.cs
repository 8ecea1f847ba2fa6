#define OUTPUT_DEBUGLOG

namespace Party
{
    using System.Collections.Generic;
    using UnityEngine;
    
#if OUTPUT_DEBUGLOG
    using Debug = dmDebug;
#endif

    public class dmPartyCardSet : MonoBehaviour
    {
        public List<dmPartyCharaCard> DaemonCardSet;
        public List<dmPartyEmptyCard> DaemonEmptyCardSet;
        public List<dmPartyCharaCard> MonsterCardSet;
        public List<dmPartyEmptyCard> MonsterEmptyCardSet;
        public List<dmPartyCharaCard> GimmickCardSet;
        public List<dmPartyEmptyCard> GimmickEmptyCardSet;
        public List<dmPartyMasterCard> MasterCardSet;
        public List<dmPartyEmptyCard> MasterEmptyCardSet;
        public List<GameObject> FriendFrameObjects;
        public dmPartyCharaCard FriendCardSet;

        public string cardsetNo = string.Empty;
        public int deckIndex = 0;
        public string deckName = string.Empty;

        private bool scene_change_ = true;

        [System.NonSerialized]
        public dmSceneController.ISceneSetting previous_scene = null;

        [System.NonSerialized]
        public dmDeck deck = null;
        private dmPartyGameController ctrl_ = null;
        private dmDeck change_deck_ = null;
        private Ready.dmReadyFriendData friend_ = null;
        private dmPartySetting.DecideState decide_ = dmPartySetting.DecideState.Unsolved;

        private bool initialied_ = false;

        public void SetDeckName(string name)
        {
            if (change_deck_ != null)
            {
                change_deck_.name = name;
            }
            if (deck != null)
            {
                deck.name = name;
            }
        }

        public void SetDeck(
            dmPartyGameController ctrl,
            dmDeck deck,
            CardType cardtype,
            Ready.dmReadyFriendData friend,
            dmPartySetting.DecideState decide,
            dmSceneController.ISceneSetting previous_scene)
        {
            ctrl_ = ctrl;

            this.deck = deck;
            change_deck_ = (dmDeck)deck.Clone();
            friend_ = friend;
            decide_ = decide;
            this.previous_scene = previous_scene;

            deckIndex = deck.index;
            deckName = deck.name;

            SetTab(cardtype);

            initialied_ = false;
        }

        public void SetTab(CardType cardtype)
        {
            var target = string.Empty;
            switch (cardtype)
            { 
            case CardType.Daemon:
                target = "DaemonCardSet";
                break;
            case CardType.Monster:
                target = "MonsterCardSet";
                break;
            case CardType.Gimmick:
                target = "GimmickCardSet";
                break;
            case CardType.MasterSkill:
                target = "MasterCardSet";
                break;
            }

            for (int i = 0; i < this.transform.childCount; ++i)
            {
                var child = this.transform.GetChild(i);
                if (child.gameObject.name == "bg_cmn_tabbg_01")
                {
                    continue;
                }

                child.gameObject.SetActive(child.name == target);
            }
        }

        public dmDeck Commit()
        {
            Debug.Log("COMMIT DECK");
            Debug.Log("BEFORE:" + deck.ToString());
            Debug.Log("AFTER:" + change_deck_.ToString());

            this.deck = change_deck_;
            this.change_deck_ = (dmDeck)this.deck.Clone();
            initialied_ = false;

            return this.deck;
        }

        public void Rollback()
        {
            change_deck_ = (dmDeck)this.deck.Clone();
            initialied_ = false;
        }

        private void Start()
        {
            cardsetNo = this.gameObject.transform.parent.gameObject.name;
        }

        private void Update()
        {
            if (!initialied_ && deck != null)
            {
                Initialize();
            }
        }

        private void InitializeByCharaSelect()
        {
            var result = dmSceneController.Instance.sceneResult as dmCharaListResult;
            if (result == null)
            {
                return;
            }

            if (result.optionDeck == null)
            {
                return;
            }

            if (result.optionDeck.index != deck.index)
            {
                return;
            }

            change_deck_ = result.optionDeck;

            if (result.cancel || result.select == null || result.select.Count != 1)
            {
                return; 
            }

            var select = result.select[0];
            switch (select.elem.type)
            {
            case dmElementData.ElementType.Daemon:
                {
                    dmCharacter change = change_deck_.daemon(result.optionIndex);
                    if (change != null && change.characterNo == select.characterNo)
                    {
                        change_deck_.daemon(result.optionIndex, null);
                    }
                    else
                    { 
                       change_deck_.daemon(result.optionIndex, select);
                    }
                }
                break;
            case dmElementData.ElementType.Monster:
                {
                    dmCharacter change = change_deck_.monster(result.optionIndex);
                    if (change != null && change.characterNo == select.characterNo)
                    {
                        change_deck_.monster(result.optionIndex, null);
                    }
                    else
                    { 
                        change_deck_.monster(result.optionIndex, select);
                    }
                }
                break;
            case dmElementData.ElementType.Gimmick:
                {
                    dmCharacter change = change_deck_.gimmick(result.optionIndex);
                    if (change != null && change.characterNo == select.characterNo)
                    {
                        change_deck_.gimmick(result.optionIndex, null);
                    }
                    else
                    { 
                        change_deck_.gimmick(result.optionIndex, select);
                    }
                }
                break;
            }
        }

        private void InitializeByMasterSelect()
        {
            var result = dmSceneController.Instance.sceneResult as dmSkillListResult;
            if (result == null)
            {
                return;
            }

            if (result.optionDeck == null)
            {
                return;
            }

            if (result.optionDeck.index != deck.index)
            {
                return;
            }

            change_deck_ = result.optionDeck;

            if (!result.commit)
            {
                return;
            }

            var data = dmMasterSkillDataSet.Get().Find(result.selectedNo);
            if (data == null)
            {
                return;
            }

            var change = result.optionDeck.masterskill(result.optionIndex);
            bool unequip = change != null && change.no == data.no;
            {
                change_deck_ = result.optionDeck;
                change_deck_.masterskill(result.optionIndex, !unequip ? data : null);
            }
        }

        private void Initialize()
        {
            if (scene_change_)
            {
                scene_change_ = false;

                InitializeByCharaSelect();
                InitializeByMasterSelect();
            }

            if (change_deck_ == null)
            {
                change_deck_ = (dmDeck)deck.Clone();
            }

            for (int i = 0; i < 5; ++i)
            {
                if (change_deck_.daemon(i) != null)
                {
                    DaemonCardSet[i].gameObject.SetActive(true);
                    DaemonCardSet[i].SetSpec(change_deck_.daemon(i));
                    DaemonCardSet[i].SetOnCall(CardType.Daemon, i, OnClick);
                }
                else
                {
                    DaemonCardSet[i].gameObject.SetActive(false);
                }

                if (change_deck_.monster(i) != null)
                {
                    MonsterCardSet[i].gameObject.SetActive(true);
                    MonsterCardSet[i].SetSpec(change_deck_.monster(i));
                    MonsterCardSet[i].SetOnCall(CardType.Monster, i, OnClick);
                }
                else
                {
                    MonsterCardSet[i].gameObject.SetActive(false);
                }

                if (change_deck_.gimmick(i) != null)
                {
                    GimmickCardSet[i].gameObject.SetActive(true);
                    GimmickCardSet[i].SetSpec(change_deck_.gimmick(i));
                    GimmickCardSet[i].SetOnCall(CardType.Gimmick, i, OnClick);
                }
                else
                {
                    GimmickCardSet[i].gameObject.SetActive(false);
                }

                if (change_deck_.masterskill(i) != null)
                {
                    MasterCardSet[i].gameObject.SetActive(true);
                    MasterCardSet[i].SetSpec(change_deck_.masterskill(i));
                    MasterCardSet[i].SetOnCall(CardType.MasterSkill, i, OnClick);
                }
                else
                {
                    MasterCardSet[i].gameObject.SetActive(false); 
                }

                DaemonEmptyCardSet[i].SetOnCall(CardType.Daemon, i, OnClick);
                MonsterEmptyCardSet[i].SetOnCall(CardType.Monster, i, OnClick);
                GimmickEmptyCardSet[i].SetOnCall(CardType.Gimmick, i, OnClick);
                MasterEmptyCardSet[i].SetOnCall(CardType.MasterSkill, i, OnClick);
            }

            foreach (var item in FriendFrameObjects)
            { 
                item.SetActive(true);
            }
            if (friend_ != null)
            {
                FriendCardSet.gameObject.SetActive(true);
                FriendCardSet.SetSpec(friend_.chara);
                FriendCardSet.SetOnCall(CardType.Daemon, 4, null);
            }
            else if (decide_ == dmPartySetting.DecideState.Quest)
            {
                foreach (var item in FriendFrameObjects)
                { 
                    item.SetActive(false);
                }
            }

            initialied_ = true;
        }

        private void OnClick(CardType cardtype, int index)
        {
            dmSe.Instance.PlayTap1();

            if (cardtype != CardType.MasterSkill)
            {
                var selected = GetCharacter(cardtype, index);
                List<long> exlusion = new List<long>();

                var setupcall = new SetupCall(cardtype, change_deck_, selected);
                var setting = new dmCharaListSetting(
                    "04110_demonlist",
                    CardType2Limitter(cardtype),
                    dmCharaListItem.SummaryType.Mana,
                    dmCharaListView.CharaDialogType.LongTouch,
                    1,
                    true,
                    true,
                    exlusion,
                    "同一キャラ",
                    ctrl_.changed,
                    index,
                    change_deck_,
                    cardtype,
                    previous_scene,
                    true);

                setting.SetFilter(new dmCharaListView.dmFilter(dmCharaListView.FilterWithoutBoostMaterial));

                setting.SetSetupCall(new dmCharaListView.dmItemSetupCall(setupcall.Setup));

                dmSceneController.Instance.LoadScene(setting.sceneName, setting);
            }
            else
            {
                var selected = change_deck_.masterskill(index);
                var setupcall = new SetupMasterCall(selected == null ? -1 : selected.no, change_deck_);

                dmSkillListSetting setting = new dmSkillListSetting();
                setting.setupcall = new dmSkillListView.SetupCall(setupcall.Setup);
                setting.closeOnSelected = true;
                setting.changed = ctrl_.changed;
                setting.optionDeck = change_deck_;
                setting.optionIndex = index;
                setting.previousScene = previous_scene;
                dmSceneController.Instance.LoadScene(setting);
            }
        
        }

        private dmCharacter GetCharacter(CardType cardtype, int index)
        {
            switch (cardtype)
            {
            case CardType.Daemon:
                return change_deck_.daemon(index);
            case CardType.Monster:
                return change_deck_.monster(index);
            case CardType.Gimmick:
                return change_deck_.gimmick(index);
            }
            return null;
        }

        private dmCharaListFilter.Limitter CardType2Limitter(CardType cardtype)
        {
            switch (cardtype)
            {
            case CardType.Daemon:
                return dmCharaListFilter.Limitter.DaemonOnly;
            case CardType.Monster:
                return dmCharaListFilter.Limitter.MonsterOnly;
            case CardType.Gimmick:
                return dmCharaListFilter.Limitter.GimmickOnly;
            }
            return dmCharaListFilter.Limitter.None;
        }

        private class SetupCall
        {
            public SetupCall(CardType cardtype, dmDeck deck, dmCharacter select)
            {
                cardtype_ = cardtype;
                deck_ = deck;
                select_ = select;
            }

            public void Setup(dmCharaListItem item)
            {
                if (cardtype_ == CardType.Gimmick)
                {
                    GimmickSetup(item);
                    return;
                }
                if (item.chara == null)
                {
                    return;
                }

                if (select_ != null)
                {
                    if (item.chara.characterNo == select_.characterNo)
                    {
                        item.SetNotice("外す");
                        item.SetPosition(dmCharaListPosition.First);
                        return;
                    }
                    if (item.chara.baseElementNo == select_.baseElementNo)
                    {
                        return;
                    }
                }

                if (deck_ != null && deck_.ContainsElement(item.chara))
                {
                    item.SetGrayout("編成中");
                    return;
                }          
            }

            private void GimmickSetup(dmCharaListItem item)
            {
                if (item.chara == null)
                {
                    return;
                }

                if (select_ != null)
                {
                    if (item.chara.characterNo == select_.characterNo)
                    {
                        item.SetNotice("外す");
                        item.SetPosition(dmCharaListPosition.First);
                        return;
                    }
                }

                if (deck_ != null && deck_.ContainsCharacter(item.chara))
                {
                    item.SetGrayout("編成中");
                    return;
                }   
            }

            private CardType cardtype_;
            private dmDeck deck_;
            private dmCharacter select_ = null;
        }

        private class SetupMasterCall
        {
            public SetupMasterCall(int no, dmDeck deck)
            {
                selected_ = no;
                deck_ = deck;
            }

            public void Setup(
                dmMasterSkillData skill,
                ref dmSkillListView.SortPosition sortposition,
                out string notice,
                out string grayout,
                ref bool interactive)
            {
                if (skill.no == selected_)
                {
                    sortposition = dmSkillListView.SortPosition.First;
                    notice = "外す";
                    grayout = null;
                }
                else if (deck_ != null)
                {
                    if (deck_.ContainsMasterSkill(skill))
                    {
                        notice = null;
                        grayout = "編成中";
                    }
                    else
                    {
                        notice = null;
                        grayout = null;
                    }
                }
                else
                {
                    notice = null;
                    grayout = null;
                }
            }

            private dmDeck deck_;
            private int selected_ = -1;
        }
    }
}
