/*
 * Lists trigger kinds for the edit tool, filtered to all triggers, measure triggers or currently
 * displayed triggers, and lets one be chosen. Item clicks go through OnClickTriggerItem to keep a
 * single selection. Display or Back sets done, which ExecTriggerList polls before reading
 * selected. Hidden removes the chosen trigger's targets from the quest and keeps the panel open.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Collections.Generic;

namespace Quest
{
    public class dmTriggerPanel : MonoBehaviour
    {
        /// <summary>
        /// Exclusive upper bound for the trigger loops, which step through every integer from
        /// dmTrigger.Kill's value up to 149, whether or not a named enum member has that value.
        /// </summary>
        private const int TriggerEnd = 150;

        public dmTriggerTargetPanel targetPanel;

        public ScrollRect TriggerList;
        public RectTransform TriggerContents;
        public dmTriggerPanelItem TriggerItemPrefab;

        public Toggle ListFilterMeasure;
        public Toggle ListFilterDisplay;

        public Button DisplayButton;
        public Button HiddenButton;
        public Toggle PanelViewToggle;

        public Button BackButton;

        private bool done_;
        public bool done{ get { return done_; } }

        private dmTriggerPanelItem selected_;

        // Use this for initialization
        void Start()
        {
            ListFilterMeasure.onValueChanged.AddListener(OnToggleFilter);
            ListFilterDisplay.onValueChanged.AddListener(OnToggleFilter);
            DisplayButton.onClick.AddListener(OnClickDisplay);
            HiddenButton.onClick.AddListener(OnClickHidden);
            BackButton.onClick.AddListener(OnBack);
            // The toggle is set from the quest before its listener is added, so this initial value
            // does not call SetTriggerViewVisible back.
            PanelViewToggle.isOn = dmQuest.Instance.GetTriggerViewVisible() == true;
            PanelViewToggle.onValueChanged.AddListener((r) => { OnToggleView(r); });

            TriggerItemPrefab.gameObject.SetActive(false);
        }

        public void Setup()
        {
            SetupTriggerData();
            done_ = false;
        }

        private void SetupTriggerData()
        {
            // The loop stops before index 0, so the first child of the content is never destroyed.
            for (int ii = TriggerContents.childCount - 1; ii > 0; ii--)
            {
                Destroy(TriggerContents.GetChild(ii).gameObject);
            }
            IEnumerable<dmTrigger> triggers;
            // The display filter wins when both toggles are on; with neither on, every trigger is
            // listed.
            if (ListFilterDisplay.isOn)
            {
                triggers = ListupDisplayTriggers();
            }
            else if (ListFilterMeasure.isOn)
            {
                triggers = ListupMeasureTriggers();
            }
            else
            {
                triggers = ListupTriggers();
            }
            foreach (var trigger in triggers)
            {
                var triggerItem = Instantiate(TriggerItemPrefab, TriggerContents);
                triggerItem.Setup(trigger, IsDisplayTrigger(trigger), OnClickTriggerItem);
            }
        }

        private IEnumerable<dmTrigger> ListupTriggers()
        {
            var list = new List<dmTrigger>();
            for (var ii = dmTrigger.Kill; (int)ii < TriggerEnd; ii++)
            {
                list.Add(ii);
            }
            return list;
        }


        private IEnumerable<dmTrigger> ListupMeasureTriggers()
        {
            var q = dmQuest.Instance;
            var list = new List<dmTrigger>();
            for (var ii = dmTrigger.Kill; (int)ii < TriggerEnd; ii++)
            {
                if (q.IsMeasureTrigger(ii) == false) continue;
                list.Add(ii);
            }
            return list;
        }

        private IEnumerable<dmTrigger> ListupDisplayTriggers()
        {
            // Each trigger with at least one target in the quest appears once, sorted by enum
            // value.
            var list = new List<dmTrigger>(dmQuest.Instance.triggerTarget.Select((x) => x.trigger).Distinct());
            list.Sort();
            return list;
        }

        private bool IsDisplayTrigger(dmTrigger trigger)
        {
            var target = dmQuest.Instance.triggerTarget.Find((t) => t.trigger == trigger);
            return target != null; 
        }

        /// <summary>
        /// Another item that was selected is cleared first; selected_ then follows the clicked
        /// item's own selected flag.
        /// </summary>
        private void OnClickTriggerItem(dmTriggerPanelItem item)
        {
            if (selected_ != null && selected_ != item)
            {
                selected_.SetSelected(false);
            }
            if (item.selected)
            {
                selected_ = item;
            }
            else
            {
                selected_ = null;
            }
        }

        private void OnClickDisplay()
        {
            if (selected_ != null)
            {
                done_ = true;
            }
        }

        /// <summary>
        /// Removes every quest target for the selected trigger and marks its row as not displayed;
        /// the selection stays and the panel stays open.
        /// </summary>
        private void OnClickHidden()
        {
            if (selected_ != null)
            {
                dmQuest.Instance.triggerTarget.RemoveAll((t) => t.trigger == selected_.trigger);
                selected_.SetView(false);
            }
        }

        private void OnToggleView(bool r)
        {
            dmQuest.Instance.SetTriggerViewVisible(r);
        }

        private void OnToggleFilter(bool r)
        {
            SetupTriggerData();
        }

        /// <summary>
        /// Clearing the selection before setting done makes ExecTriggerList return to the menu
        /// instead of opening the target panel.
        /// </summary>
        private void OnBack()
        {
            selected_ = null;
            done_ = true;
        }

        public dmTriggerPanelItem selected { get { return selected_; } }
    }
}
