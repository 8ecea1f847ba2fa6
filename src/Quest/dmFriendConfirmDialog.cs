/*
 * Shows a friend-request confirmation for the friend data passed to Setup, filling in the quest
 * title, the player's profile and the character's stats and skills. Setup stores the friend, and
 * the next Update fills the widgets once and starts an async icon load. Yes sends an invite
 * request and, on an OK result, opens a finish dialog whose done flag Update copies into this
 * dialog's done, while No sets done at once. Callers poll done and yes, and a click guard lets
 * only the first answer count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Api;

namespace Quest
{
    public class dmFriendConfirmDialog : MonoBehaviour
    {
        /// <summary>
        /// Binds one skill's name, reading and level to a box; a null skill hides the whole box and
        /// leaves the texts untouched.
        /// </summary>
        [Serializable]
        public class SkillData
        {
            public GameObject Box;
            public TextMeshProUGUI NameText;
            public TextMeshProUGUI RubyText;
            public TextMeshProUGUI LevelText;

            public void Set(dmActiveSkillData spec)
            {
                if (spec == null)
                {
                    Box.SetActive(false);
                    return;
                }
                NameText.text = spec.name;
                LevelText.text = spec.level.ToString();
                // A null or empty ruby hides the ruby text object instead of leaving a blank
                // reading above the name.
                if (spec.ruby != null && spec.ruby != String.Empty)
                {
                    RubyText.text = spec.ruby;
                }
                else
                {
                    RubyText.gameObject.SetActive(false);
                }
            }

            public void Set(dmPassiveSkillData spec)
            {
                if (spec == null)
                {
                    Box.SetActive(false);
                    return;
                }
                NameText.text = spec.name;
                // Passive levels get a " Lv" prefix, so level 3 shows as " Lv3", while active
                // skill levels show the bare number.
                LevelText.text = " Lv" + spec.level.ToString();
                if (spec.ruby != null && spec.ruby != String.Empty)
                {
                    RubyText.text = spec.ruby;
                }
                else
                {
                    RubyText.gameObject.SetActive(false);
                }
            }
        }

        public TextMeshProUGUI TitleText;
        public TextMeshProUGUI CaptionText;
        public TextMeshProUGUI PlayerNameText;
        public TextMeshProUGUI PlayerLevelText;
        public TextMeshProUGUI LastLoginText;
        public TextMeshProUGUI CharaNameText;
        public TextMeshProUGUI CharaLevelText;
        public Image CharaImage;
        public Image FrameImage;
        public Image DivisionImage;
        public TextMeshProUGUI HpText;
        public TextMeshProUGUI AtkText;
        public SkillData ActiveSkill;
        public SkillData PassiveSkill;
        public Button YesButton;
        public Button NoButton;
        public dmFriendFinishDialog FinishDialogPrefab;
        public CharaDialog.dmCharaWindow CharaDialogPrefab;
        public GameObject ClearStampObject;
        /// <summary>
        /// Null until Setup runs; Update uses that to skip initialization.
        /// </summary>
        private Ready.dmReadyFriendData friend_;

        private bool done_;
        private bool clicked_;
        /// <summary>
        /// Records which button was pressed, not whether the invite succeeded.
        /// </summary>
        private bool yesno_;
        private bool initialized_;
        private dmFriendFinishDialog finishdialog;
        private Api.Friend.Invite invite;

        public bool yes
        {
            get { return yesno_; }
        }

        public bool done
        {
            get { return done_; }
        }

        public void Setup(Ready.dmReadyFriendData friend)
        {
            friend.chara.RestoreGuestActiveSkill();

            friend_ = friend;
            clicked_ = false;
            done_ = false;
            // Clearing initialized_ makes the next Update refill every widget from the newly
            // stored friend.
            initialized_ = false;
        }

        void Start()
        {
            YesButton.onClick.AddListener(OnYesClick);
            NoButton.onClick.AddListener(OnNoClick);
        }

        void Update()
        {
            if (!initialized_ && friend_ != null)
            {
                Initialize();
            }

            // While a finish dialog is open its done flag is mirrored into done_ each frame; once
            // it reports done it is destroyed and the reference cleared, so this check stops
            // running.
            if (finishdialog != null)
            {
                done_ = finishdialog.done;
                if (done)
                {
                    Destroy(finishdialog.gameObject);
                    finishdialog = null;
                }
            }
        }

        void Initialize()
        {
            TitleText.text = dmQuest.Instance.spec.nameWithDegree(dmQuest.Instance.degree);
            CaptionText.text = dmQuest.Instance.spec.caption;
            PlayerNameText.text = friend_.friend_name;
            PlayerLevelText.text = friend_.level.ToString();
            // Time elapsed since the last login, formatted by TimeFormatter.RemainTimeShort with
            // "前" appended.
            LastLoginText.text = TimeFormatter.RemainTimeShort(DateTime.Now - friend_.lastlogin) + "前";
            CharaNameText.text = friend_.chara.name;
            CharaLevelText.text = friend_.chara.level.ToString();
            DivisionImage.sprite = dmDivisionData.GetIconSprite(friend_.chara.elem.division);
            HpText.text = friend_.chara.maxHp.ToString();
            AtkText.text = friend_.chara.atk.ToString();
            ActiveSkill.Set(friend_.chara.activeSkill);
            // With no passive skills the passive box is left as the prefab has it rather than
            // hidden.
            if (friend_.chara.passiveSkillCount > 0)
            {
                PassiveSkill.Set(friend_.chara.passiveSkill(0));
            }
            // The icon stays hidden until LoadChara delivers a sprite; if the load returns null it
            // stays hidden.
            CharaImage.gameObject.SetActive(false);

            StartCoroutine(LoadChara());

            initialized_ = true;
        }

        IEnumerator LoadChara()
        {
            //キャラアイコン
            yield return dmBundleManager.Get().LoadSprite(
            "chara/",
            friend_.chara.icon_bundle_path,
            friend_.chara.icon_asset_path,
            (sprite, r, m) =>
            {
                if (sprite != null)
                {
                    CharaImage.gameObject.SetActive(true);
                    CharaImage.sprite = sprite;
                }
            });
        }

        private void OnYesClick()
        {
            // clicked_ blocks further presses of either button once an answer is chosen.
            if (clicked_) { return; }
            yesno_ = true;
            clicked_ = true;

            invite = new Api.Friend.Invite(friend_.friend_id);
            // The callback branches on invite.result: OK opens the finish dialog on the quest
            // canvas, any other non-error result shows a notice whose text comes from
            // Result2Japanease, and an error status creates neither dialog here.
            StartCoroutine(Api.CallApi.Call(invite, (Api.Friend.Invite invite, Api.Status status) =>
            {
                if (invite.result == Api.Friend.Invite.Result.OK)
                {
                    finishdialog = Instantiate(FinishDialogPrefab, dmQuest.Instance.uiCanvas.GetComponent<RectTransform>());
                    finishdialog.Setup(dmQuest.Instance.spec.nameWithDegree(dmQuest.Instance.degree),
                    dmQuest.Instance.spec.caption);
                }
                else if (!invite.isError)
                {
                    dmNoticeDialog.Create(
                        "フレンド申請エラー",
                        Api.Friend.Invite.Result2Japanease(friend_.friend_name, invite.result),
                        OnFriendErrorDialogDone,
                        dmQuest.Instance.uiCanvas.GetComponent<RectTransform>());
                }
            }, null));
        }

        /// <summary>
        /// Closing the error notice ends this dialog with yes still true.
        /// </summary>
        private void OnFriendErrorDialogDone()
        {
            done_ = true;
            clicked_ = true;
        }

        private void OnNoClick()
        {
            if (clicked_) { return; }
            yesno_ = false;
            // No ends the dialog immediately without sending any request.
            done_ = true;
            clicked_ = true;
        }

        //キャラ詳細表示
        public void OnCharaDialog()
        {
            StartCoroutine(CharaDialogRoutine());
        }

        IEnumerator CharaDialogRoutine()
        {
            // Only one character window is opened at a time; if one is already enabled the routine
            // exits.
            if (CharaDialog.dmCharaWindow.isEnableWindow)
            {
                yield break;
            }

            // The window is parented to the object named "Canvas", looked up by name on each call.
            var canvas = GameObject.Find("Canvas").GetComponent<RectTransform>();
            var dialog = Instantiate(CharaDialogPrefab, canvas);
            dialog.Setup(friend_.chara, null);
            // The clear stamp is hidden while the character window is open and shown again once
            // its done flag is set, after which the window is destroyed.
            ClearStampObject.SetActive(false);

            while (!dialog.done)
            {
                yield return null;
            }
            ClearStampObject.SetActive(true);

            Destroy(dialog.gameObject);
        }
    }
}
