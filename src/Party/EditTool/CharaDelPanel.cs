/*
 * Lists the player's characters of one element type as rows, lets the user mark rows, and removes
 * the marked ones from dmPlayer.Instance.characters. Start hides the row template, wires the
 * buttons and draws the first list. Each type button stores a new filter and rebuilds the list,
 * and Delete removes entries by characterNo and then rebuilds, so the rows follow the current
 * dictionary and filter.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Party.EditTool
{
    public class CharaDelPanel : MonoBehaviour
    {
        public PartyEditPanel PartyEditPanel;
        public Button DaemonButton;
        public Button MonsterButton;
        public Button GimmickButton;
        public ScrollRect CharaListView;
        public RectTransform CharaListContent;
        public CharaDelItem CharaListItem;
        public Button ReverseButton;
        public Button DeleteButton;
        public Button BackButton;
        /// <summary>
        /// Current filter. It holds the enum's default value until a type button is clicked, so the
        /// first list built in Start uses that default.
        /// </summary>
        dmElementData.ElementType elemtype;
        List<CharaDelItem> items = new List<CharaDelItem>();

        // Start is called before the first frame update
        void Start()
        {
            // The template stays in the scene only to be cloned; UpdateCharas activates each clone
            // itself.
            CharaListItem.gameObject.SetActive(false);
            DaemonButton.onClick.AddListener(OnClickDaemon);
            MonsterButton.onClick.AddListener(OnClickMonster);
            GimmickButton.onClick.AddListener(OnClickGimmick);
            ReverseButton.onClick.AddListener(OnClickReverse);
            DeleteButton.onClick.AddListener(OnClickDelete);
            BackButton.onClick.AddListener(OnClickBack);
            UpdateCharas();
        }

        private void UpdateCharas()
        {
            // Old rows are destroyed and forgotten before rebuilding, so repeated filter clicks
            // never stack duplicate rows.
            foreach(var item in items)
            {
                Destroy(item.gameObject);
            }
            items.Clear();

            var query = from x in dmPlayer.Instance.characters where x.Value.elem.type == elemtype select x.Value;
            foreach (var chara in query)
            {
                var item = Instantiate(CharaListItem, CharaListContent);
                item.Setup(chara);
                item.gameObject.SetActive(true);
                items.Add(item);
            }
        }

        private void OnClickDaemon()
        {
            this.elemtype = dmElementData.ElementType.Daemon;
            UpdateCharas();
        }

        private void OnClickMonster()
        {
            this.elemtype = dmElementData.ElementType.Monster;
            UpdateCharas();
        }

        private void OnClickGimmick()
        {
            this.elemtype = dmElementData.ElementType.Gimmick;
            UpdateCharas();
        }

        private void OnClickReverse()
        {
            foreach(var item in items)
            {
                // Runs each row's own click handler, the same as the user clicking every row once.
                item.OnClick();
            }
        }

        private void OnClickDelete()
        {
            // Selection state lives on the rows, so it is read before UpdateCharas destroys them;
            // the rebuilt rows come from the trimmed dictionary.
            var query = from x in items where x.selected select x.chara.characterNo;
            foreach(var no in query)
            {
                dmPlayer.Instance.characters.Remove(no);
            }
            UpdateCharas();
        }

        private void OnClickBack()
        {
            PartyEditPanel.SetToTop();
        }
    }
}
