/*
 * Shows one selectable support character on the friend-choice list and turns a tap into a move to
 * party setup. The owning list instantiates the row and calls Setup, which only stores the quest,
 * degree, owner and row data. The drawing waits for Update, which runs Initialize once data is set
 * and the initialized flag is false. Initialize picks the player block or the story label by kind,
 * fills the stats, skills, category label, badge, colour and friend points, then starts the icon
 * load. OnClickCommit passes the chosen data to the party scene, and OnClickChara asks the owner
 * to open the detail dialog.
 */
namespace Ready
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;
    using Training;
    using Party;

    public class dmReadyFriendListItem : MonoBehaviour
    {
        public GameObject PlayerInfo;
        public TMPro.TextMeshProUGUI PlayerNameText;
        public TMPro.TextMeshProUGUI PlayerLevelText;
        public TMPro.TextMeshProUGUI PlayerLastLoginText;
        public TMPro.TextMeshProUGUI StoryCharaText;
        public TMPro.TextMeshProUGUI CharaNameText;
        public Image CharaImage;
        public Image DivisionImage;
        public TMPro.TextMeshProUGUI CharaLevelText;
        public TMPro.TextMeshProUGUI CharaMaxHpText;
        public TMPro.TextMeshProUGUI CharaAttackText;
        public dmMatenChara.SkillBox ActiveSkill;
        public dmMatenChara.SkillBox PassiveSkill;
        public Image BgImage;
        public Image FriendGengeImage;
        public TMPro.TextMeshProUGUI FriendTypeText;
        public TMPro.TextMeshProUGUI RetainFriendPointText;
        public TMPro.TextMeshProUGUI FriendPointText;
        public Sprite SubCharaSprite;
        public Sprite FriendSprite;
        public Sprite GuestSprite;
        public Sprite GuestBgSprite;
        public Color SubCharaColor = new Color(255 / 255.0f, 248 / 255.0f, 51 / 255.0f);
        public Color FriendColor = new Color(253 / 255.0f, 184 / 255.0f, 51 / 255.0f);
        public Color GuestColor = new Color(197 / 255.0f, 134 / 255.0f, 255 / 255.0f);

        private dmQuestData quest_;
        private dmQuestData.dmDegreeData degree_;
        private dmReadyFriendList owner_;
        private dmReadyFriendData data_;
        private bool initialized_;

        public dmReadyFriendData data { get { return data_; } }
        /// <summary>
        /// Null when no data has been set, so a caller that reads the character must cope with
        /// null.
        /// </summary>
        public dmCharacter chara { get { return data == null ? null : data.chara; } }

        public void Setup(dmQuestData quest, dmQuestData.dmDegreeData degree, dmReadyFriendList owner, dmReadyFriendData data)
        {
            quest_ = quest;
            degree_ = degree;
            owner_ = owner;
            data_ = data;
            // Clearing the flag makes the next Update redraw the row, so calling Setup again with
            // new data refreshes a row that was already drawn.
            initialized_ = false;
        }

        // Start is called before the first frame update
        void Start()
        {
            // Needs a Button component on the same GameObject; a tap anywhere on the row commits
            // this choice.
            GetComponent<Button>().onClick.AddListener(OnClickCommit);
        }

        // Update is called once per frame
        void Update()
        {
            // The list calls Setup straight after Instantiate, so the first Update already has
            // data and draws the row once.
            if (!initialized_ && data != null)
            {
                Initialize();
            }
        }

        private void Initialize()
        {
            // A story companion has no owning player, so the player name, level and last login
            // block is hidden and the story label is shown instead.
            if (data.kind == dmFriendKind.Sub)
            {
                PlayerInfo.SetActive(false);
                StoryCharaText.gameObject.SetActive(true);
            }
            else
            {
                PlayerNameText.text = "" + data.friend_name;
                PlayerLevelText.text = "" + data.level;
                // The elapsed time since the last login uses the local clock, is formatted short
                // by TimeFormatter and gets a fixed suffix.
                PlayerLastLoginText.text = TimeFormatter.RemainTimeShort(DateTime.Now - data.lastlogin) + "前";
                PlayerInfo.SetActive(true);
                StoryCharaText.gameObject.SetActive(false);
            }
            CharaNameText.text = data.chara.name;
            DivisionImage.sprite = dmDivisionData.GetIconSprite(data.chara.elem.division);
            //レベルをセット
            CharaLevelText.text = "" + data.chara.level;
            //ステータスをセット
            CharaMaxHpText.text = "" + data.chara.maxHp;
            CharaAttackText.text = "" + data.chara.atk;
            //アクションスキルとパッシブスキルを上書きする
            if (data.chara.activeSkill != null)
            {
                ActiveSkill.Set(data.chara.activeSkill, false);
            }
            else
            {
                ActiveSkill.Reset();
            }
            // Only the first passive skill fits in the row; with a count of zero the box is reset
            // to empty.
            if (data.chara.passiveSkillCount > 0)
            {
                PassiveSkill.Set(data.chara.passiveSkill(0), false);
            }
            else
            {
                PassiveSkill.Reset();
            }
            //ゲスト、フレンド、ストーリー相棒の区別をする
            Sprite sprite = null;
            // For a kind that no case handles, the label stays null and is cleared, the colour
            // stays white and the badge keeps the prefab's sprite.
            Color color = Color.white;
            string cate = null;
            switch (data.kind)
            {
                case dmFriendKind.Friend:
                    cate = "フレンド";
                    sprite = FriendSprite;
                    color = FriendColor;
                    break;
                case dmFriendKind.Guest:
                    cate = "ゲスト";
                    sprite = GuestSprite;
                    color = GuestColor;
                    // Only guests swap the background; the other kinds keep the prefab's
                    // background.
                    BgImage.sprite = GuestBgSprite;
                    break;

                case dmFriendKind.Sub:
                    cate = "ストーリー";
                    sprite = SubCharaSprite;
                    color = SubCharaColor;
                    break;

            }
            if (cate != null)
            {
                FriendTypeText.text = cate;
                FriendTypeText.color = color;
            }
            else
            {
                FriendTypeText.text = string.Empty;
            }
            if (sprite != null)
            {
                FriendGengeImage.sprite = sprite;
            }
            //フレニーポイントセット
            if (data.friend_point > 0)
            {
                FriendPointText.text = data.friend_point + "pt";
                FriendPointText.color = color;
                RetainFriendPointText.gameObject.SetActive(true);
            }
            else
            {
                FriendPointText.text = string.Empty;
                FriendPointText.color = color;
                RetainFriendPointText.gameObject.SetActive(false);
            }
            // The icon loads in the background, and the flag is set at once so the next Update
            // neither redraws the row nor starts a second load.
            StartCoroutine(LoadImage());
            initialized_ = true;
        }

        private IEnumerator LoadImage()
        {
            yield return dmBundleManager.Get().LoadImage("chara/", data.chara.icon_bundle_path, data.chara.icon_asset_path, CharaImage, null);
        }

        public void OnClickCommit()
        {
            var setting = new dmPartySetting();
            setting.Load();
            // The party screen opens on the Daemon tab in quest-decide mode, with this row's data
            // as the chosen friend.
            setting.tab = CardType.Daemon;
            setting.decide = dmPartySetting.DecideState.Quest;
            setting.friend = data; //選んだ相手
            setting.quest = quest_;
            setting.degree = degree_;
            dmSceneController.Instance.LoadScene(setting, null);
        }

        public void OnClickChara()
        {
            // The owner ignores the request while a character dialog is already open.
            owner_.OnClickCharaDialog(data.chara);
        }
    }
}
