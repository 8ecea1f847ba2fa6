/*
 * Builds a scrollable list of every master skill, ordered by a per-skill sort position and then by
 * skill number, and reports the chosen skill back to the previous scene. Start pulls options from
 * the scene setting and fires OnStart. Initialize then creates one row per skill and lets the
 * setup delegate choose each row's position, notice, grayout text and interactivity. A counter of
 * pending row loads keeps the Loading object visible until the rows report back through OnLoad. A
 * click either returns at once with the skill number or toggles a single selection, whose number
 * OnClickReturn sends back uncommitted.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Party
{
    public class dmSkillListView : MonoBehaviour
    {
        [Serializable] public class StartEvent : UnityEvent<dmSkillListView> { }
        [Serializable] public class ChangeEvent : UnityEvent<dmSkillListView, dmSkillListItem> { }
        public enum SortPosition
        {
            Normal = 0,
            First = 1,
            Last = 2,
        }
        /// <summary>
        /// Called once per skill. Position and interactive arrive preset to Normal and true, and
        /// when no delegate is set, notice and grayout stay null.
        /// </summary>
        public delegate void SetupCall(dmMasterSkillData skill, ref SortPosition sortposition, out string notice, out string grayout, ref bool interactive);
        public RectTransform Contents;
        public GameObject Prefab;
        public GameObject Loading;
        public bool closeOnSelected;
        public bool canSelect = true;
        public StartEvent OnStart = new StartEvent();
        public ChangeEvent OnChange = new ChangeEvent();
        public ChangeEvent OnClick = new ChangeEvent();
        /// <summary>
        /// Skill number of the current selection, or -1 when nothing is selected; OnClickReturn
        /// sends this value even when it is -1.
        /// </summary>
        int selected_ = -1;
        dmSkillListRangeIcon rangeicon;
        List<dmSkillListItem> items = new List<dmSkillListItem>();
        int loading_;
        string selected_notice_;
        dmSkillListItem selectedItem_;
        SetupCall setupcall_;
        /// <summary>
        /// Write-only. Start replaces the stored delegate whenever the scene setting is a
        /// dmSkillListSetting, even with null.
        /// </summary>
        public SetupCall OnSetup
        {
            set { setupcall_ = value; }
        }

        public void MoveToTop()
        {
            Contents.anchoredPosition = Vector2.zero;
            ScrollRect scroll = Contents.GetComponentInParent<ScrollRect>();
            if (scroll != null)
            {
                scroll.StopMovement();
            }
        }

        void Start()
        {
            dmSkillListSetting setting = dmSceneController.Instance.sceneSettting as dmSkillListSetting;
            if (setting != null)
            {
                closeOnSelected = setting.closeOnSelected;
                setupcall_ = setting.setupcall;
            }

            // Raised after the scene setting is applied but before any row exists, so listeners
            // can still change OnSetup, canSelect and similar options.
            OnStart.Invoke(this);

            rangeicon = GetComponent<dmSkillListRangeIcon>();

            Initialize();
        }

        void Initialize()
        {
            foreach (dmMasterSkillData skill in dmPlayer.Instance.masterskills.Values)
            {
                GameObject go = GameObject.Instantiate(Prefab, Contents);
                dmSkillListItem setting = go.GetComponent<dmSkillListItem>();

                // Counted before Setup so that each row's later OnLoad call has a matching
                // increment.
                loading_++;

                string notice = null;
                string grayout = null;
                SortPosition position = SortPosition.Normal;
                bool interactive = true;
                if(setupcall_ != null)
                {
                    setupcall_(skill, ref position, out notice, out grayout, ref interactive);
                }
                setting.Setup(skill, rangeicon.GetSkillRangeIcon(skill), OnLoad, OnClickItem, position, interactive, grayout, notice);
                items.Add(setting);
            }

            items.Sort((dmSkillListItem a, dmSkillListItem b) =>
            {
                // The order is First, then Normal, then Last, with ascending skill number inside
                // each group; for example, skills 9 (First), 2 (Normal) and 5 (Last) end up as 9,
                // 2, 5.
                if (a.skill.no == b.skill.no) return 0;
                if(a.sortPosition != b.sortPosition)
                {
                    if (a.sortPosition == SortPosition.First) return -1;
                    if (a.sortPosition == SortPosition.Last) return 1;
                    if (b.sortPosition == SortPosition.First) return 1;
                    if (b.sortPosition == SortPosition.Last) return -1;
                }

                return a.skill.no - b.skill.no;
            });
            for (int i = 0; i < items.Count; i++)
            {
                // Makes the child order under Contents match the sorted list, since the rows were
                // instantiated in dictionary order.
                items[i].transform.SetSiblingIndex(i);
            }

            if (loading_ > 0)
            {
                Loading.SetActive(true);
            }
        }

        void OnLoad(dmSkillListItem item)
        {
            if (--loading_ == 0)
            {
                Loading.SetActive(false);
            }
        }

        void OnClickItem(dmSkillListItem item)
        {
            if (item.isGrayout)
            {
                return;
            }

            if (closeOnSelected)
            {
                dmSkillListResult result = new dmSkillListResult();
                result.commit = true;
                result.selectedNo = item.skill.no;
                dmSceneController.Instance.LoadPreviousScene(result);
                return;
            }

            // Clicking the selected row again puts back the notice it had before it was selected
            // and clears the selection.
            if (selected_ == item.skill.no)
            {
                item.SetNotice(selected_notice_);
                OnChange.Invoke(this, item);
                selectedItem_ = null;
                selected_notice_ = null;
                selected_ = -1;
            }
            else if (canSelect)
            {
                if (selectedItem_ != null)
                {
                    // Only one row shows the selection label. The previous row gets its saved
                    // notice back before the new row's notice is saved and replaced.
                    selectedItem_.SetNotice(selected_notice_);
                    OnChange.Invoke(this, item);
                }
                selectedItem_ = item;
                selected_ = item.skill.no;
                selected_notice_ = item.noticeMessage;
                item.SetNotice("選択中");
                OnChange.Invoke(this, item);
            }
            else
            {
                OnClick.Invoke(this, item);
            }
        }

        public void OnClickReturn()
        {
            dmSkillListResult result = new dmSkillListResult();
            result.commit = false;
            result.selectedNo = selected_;
            dmSceneController.Instance.LoadPreviousScene(result);
        }
    }
}
