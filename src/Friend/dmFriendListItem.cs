/*
 * One row for a friend, request or search result, used by the friend controller for all three.
 * Setup only stores the data and callbacks and clears initialized_; the next Update fills the
 * labels, skills and images, so calling Setup again on a live row redraws it. The Go and Ng
 * buttons forward the row to whichever callbacks Setup received, and tapping the character opens a
 * character window unless one is already open.
 */
using CharaDialog;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Friend
{
    public class dmFriendListItem : MonoBehaviour
    {
        public enum Mode
        {
            List = 0,
            Request,
            Search,
        }

        public Mode mode;
        public TMPro.TextMeshProUGUI PlayerNameText;
        public TMPro.TextMeshProUGUI PlayerLevelText;
        public TMPro.TextMeshProUGUI LastLoginText;
        public TMPro.TextMeshProUGUI CharaNameText;
        public TMPro.TextMeshProUGUI CharaLevelText;
        public Image CharaImage;
        public Image CharaDivisionImage;

        public TMPro.TextMeshProUGUI HpText;
        public TMPro.TextMeshProUGUI AtkText;
        public TMPro.TextMeshProUGUI ActiveSkillNameText;
        public TMPro.TextMeshProUGUI ActiveSkillRubyText;
        public TMPro.TextMeshProUGUI ActiveSkillLevelText;
        public TMPro.TextMeshProUGUI PassiveSkillNameText;
        public TMPro.TextMeshProUGUI PassiveSkillRubyText;
        public TMPro.TextMeshProUGUI PassiveSkillLevelText;

        public Button GoButton;
        public Button NgButton;

        public dmCharaWindow CharaWindowPrefab;

        private dmFriendData friend_;
        public dmFriendData friend { get { return friend_; } }

        /// <summary>
        /// Either callback may be null; the click handlers then do nothing.
        /// </summary>
        private Action<dmFriendListItem> ok_call_;
        private Action<dmFriendListItem> ng_call_;


        public void Setup(dmFriendData friend, Action<dmFriendListItem> okcall, Action<dmFriendListItem> ngcall)
        {
            friend_ = friend;
            ok_call_ = okcall;
            ng_call_ = ngcall;

            initialized_ = false;
        }

        private void Start()
        {
            // Each button is optional, so a layout without one still works.
            if (GoButton != null)
            {
                GoButton.onClick.AddListener(OnClickGo);
            }
            if (NgButton != null)
            {
                NgButton.onClick.AddListener(OnClickNg);
            }
        }

        /// <summary>
        /// Set false by Setup and true at the end of Initialize, so each Setup leads to one redraw.
        /// </summary>
        private bool initialized_ = false;

        private void Update()
        {
            // Drawing waits for data: a row with no friend set stays blank.
            if (!initialized_ && friend_ != null)
            {
                Initialize();
            }
        }

        private void Initialize()
        {
            PlayerNameText.text = friend.friend_name;
            PlayerLevelText.text = friend.level.ToString();

            DateTime lastLogin = friend.lastlogin;
            // Elapsed time since last login, formatted short with "前" appended.
            TimeSpan lastLoginDiff = DateTime.Now - lastLogin;
            LastLoginText.text = TimeFormatter.RemainTimeShort(lastLoginDiff) + "前";

            CharaNameText.text = friend.chara.name;
            CharaLevelText.text = friend.chara.level.ToString();

            HpText.text = friend.chara.maxHp.ToString();
            AtkText.text = friend.chara.atk.ToString();

            // With no active skill the three skill fields are blanked.
            if (friend.chara.activeSkill != null)
            {
                ActiveSkillNameText.text = friend.chara.activeSkill.name;
                ActiveSkillRubyText.text = friend.chara.activeSkill.ruby;
                ActiveSkillLevelText.text = "Lv" + friend.chara.activeSkill.level.ToString();
            }
            else
            {
                ActiveSkillNameText.text = string.Empty;
                ActiveSkillRubyText.text = string.Empty;
                ActiveSkillLevelText.text = string.Empty;
            }
            // Only the first passive skill is shown; with none, the fields are cleared.
            if (friend.chara.passiveSkillCount > 0)
            {
                dmPassiveSkillData pass = friend.chara.passiveSkill(0);
                PassiveSkillNameText.text = pass.name;
                PassiveSkillRubyText.text = pass.ruby;
                PassiveSkillLevelText.text = "Lv" + pass.level.ToString();
            }
            else
            {
                PassiveSkillNameText.text = string.Empty;
                PassiveSkillRubyText.text = string.Empty;
                PassiveSkillLevelText.text = string.Empty;
            }

            // The icon loads on this row's coroutine, so it may appear after the text.
            StartCoroutine(dmBundleManager.Get().LoadImage(
                        "chara/",
                        friend.chara.icon_bundle_path,
                        friend.chara.icon_asset_path,
                        CharaImage));
            CharaDivisionImage.sprite = dmDivisionData.GetIconSprite(friend.chara.elem.division);

            initialized_ = true;
        }

        private void OnClickGo()
        {
            if (ok_call_ != null) { ok_call_(this); }
        }

        private void OnClickNg()
        {
            if (ng_call_ != null) { ng_call_(this); }
        }

        //-------------------------------------------------
        // キャラクリック
        //-------------------------------------------------
        public void OnClickChara()
        {
            // 何かのウィンドウが開いている
            if (dmCharaWindow.isEnableWindow) { return; }
            // ウィンドウを表示
            var window = Instantiate(CharaWindowPrefab, GameObject.Find("Canvas").GetComponent<RectTransform>());
            // The isEnableWindow check above limits the screen to one open character window; this
            // one is parented to the Canvas found by name.
            window.Setup(friend.chara, null);
        }
    }
}
