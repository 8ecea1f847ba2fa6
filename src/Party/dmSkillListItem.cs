/*
 * One row in the master skill list. Setup stores the skill, range icon, callbacks, sort position,
 * interactive flag and messages. Update then waits for a skill, fills name, ruby, level,
 * explanation and the current and next mana cost, and starts a coroutine that loads the icon and
 * then calls the load callback. Start hooks the Button on the same object to OnClick, which runs
 * the click callback only while interactive. The caution mark shows a notice in preference to a
 * grayout reason.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Party
{
    public class dmSkillListItem : MonoBehaviour
    {
        /// <summary>
        /// アイコン
        /// </summary>
        public Image IconImage;

        /// <summary>
        /// 範囲アイコン
        /// </summary>
        public Image RangeImage;

        /// <summary>
        /// 名前
        /// </summary>
        public TextMeshProUGUI NameText;

        /// <summary>
        /// ルビ
        /// </summary>
        public TextMeshProUGUI RubyText;

        /// <summary>
        /// レベル
        /// </summary>
        public TextMeshProUGUI LevelText;

        /// <summary>
        /// 現在のマナコスト
        /// </summary>
        public TextMeshProUGUI CurrManaText;

        /// <summary>
        /// 次回詠唱時のマナコスト
        /// </summary>
        public TextMeshProUGUI NextManaText;

        /// <summary>
        /// 説明文
        /// </summary>
        public TextMeshProUGUI ExplainText;

        /// <summary>
        /// 注意マーク
        /// </summary>
        public Image CautionImage;

        /// <summary>
        /// グレーアウト等の理由
        /// </summary>
        public TextMeshProUGUI CautionText;

        /// <summary>
        /// 追加の注意文
        /// </summary>
        public TextMeshProUGUI NoticeText;

        /// <summary>
        /// このUIスクリプトが保持しているスキル
        /// </summary>
        private dmMasterSkillData skill_;

        /// <summary>
        /// グレーにするときの説明文
        /// </summary>
        private string grayout_;

        /// <summary>
        /// 注意文
        /// </summary>
        private string notice_;

        /// <summary>
        /// ソートポジション
        /// </summary>
        private dmSkillListView.SortPosition sortposition_;

        /// <summary>
        /// 詠唱回数
        /// </summary>
        private int castCount_;

        /// <summary>
        /// 読込完了コール
        /// </summary>
        private System.Action<dmSkillListItem> callonload_;

        /// <summary>
        /// クリック時のコール
        /// </summary>
        private System.Action<dmSkillListItem> callonclick_;

        /// <summary>
        /// インタラクティブ中かどうか
        /// </summary>
        private bool interactive_;

        /// <summary>
        /// 初期化したかどうか
        /// </summary>
        private bool initialized_;

        /// <summary>
        /// スキル
        /// </summary>
        public dmMasterSkillData skill
        {
            get { return skill_; }
        }

        /// <summary>
        /// メッセージ表示中
        /// </summary>
        public bool isMessage
        {
            // Reads activeInHierarchy, so this is false while any parent is inactive, even after
            // SetMessage turned the caution mark on.
            get { return CautionImage.gameObject.activeInHierarchy; }
        }

        /// <summary>
        /// グレーアウト中か
        /// </summary>
        public bool isGrayout
        {
            // Any non-null string counts, even an empty one; only null clears the grayout state.
            get { return (grayout_ != null); }
        }

        /// <summary>
        /// 注意ありかどうか
        /// </summary>
        public bool isNotice
        {
            get { return (notice_ != null); }
        }

        /// <summary>
        /// ソートポジション
        /// </summary>
        public dmSkillListView.SortPosition sortPosition
        {
            get { return sortposition_; }
        }

        /// <summary>
        /// 注意文
        /// </summary>
        public string noticeMessage
        {
            get { return notice_; }
        }

        /// <summary>
        /// グレーアウトの注意文
        /// </summary>
        public string grayoutMessage
        {
            get { return grayout_; }
        }

        /// <summary>
        /// インタラクティブ
        /// </summary>
        public bool interactive
        {
            get { return interactive_; }
            // Only gates OnClick; the Button component itself is not changed.
            set { interactive_ = value; }
        }

        /// <summary>
        /// セットアップ
        /// </summary>
        /// <param name="skill">マスタースキル</param>
        /// <param name="RangeIcon">範囲アイコン</param>
        /// <param name="callOnLoad">読み込み完了時のコール</param>
        /// <param name="callOnClick">クリック時のコール</param>
        /// <param name="interactive">インタラクティブかどうか</param>
        public void Setup(dmMasterSkillData skill, Sprite RangeIcon, System.Action<dmSkillListItem> callOnLoad, System.Action<dmSkillListItem> callOnClick,
            dmSkillListView.SortPosition sortposition = dmSkillListView.SortPosition.Normal, bool interactive = true, string grayout = null, string notice = null)
        {
            // castCount_ is not reset here, so a reused row keeps its earlier cast count until
            // SetCastCount is called again.
            skill_ = skill;
            callonload_ = callOnLoad;
            callonclick_ = callOnClick;
            RangeImage.sprite = RangeIcon;
            sortposition_ = sortposition;
            interactive_ = interactive;
            // Clearing the flag makes the next Update refill the texts and reload the icon for the
            // new skill.
            initialized_ = false;
            // SetMessage stores both strings itself as well as updating the caution mark.
            SetMessage(notice, grayout);
        }

        /// <summary>
        /// 注意文だけ設定を変更
        /// </summary>
        /// <param name="notice">注意文</param>
        public void SetNotice(string notice)
        {
            notice_ = notice;
            // Reapplies together with the current grayout. Setting a notice hides the grayout
            // text, and setting it back to null brings the grayout reason into view again.
            SetMessage(notice_, grayout_);
        }

        /// <summary>
        /// グレーアウトを設定
        /// </summary>
        /// <param name="grayout">グレーアウトの説明文</param>
        public void SetGrayout(string grayout)
        {
            grayout_ = grayout;
            // A grayout set while a notice is present is stored but not shown until the notice is
            // cleared.
            SetMessage(notice_, grayout_);
        }

        /// <summary>
        /// 現在の詠唱回数を設定
        /// </summary>
        /// <param name="count">詠唱回数</param>
        public void SetCastCount(int count)
        {
            // Stored even before a skill exists, so InitializeData can apply it later.
            castCount_ = count;
            
            // For a count of 2 the current field shows cost(2) and the next field shows cost(3),
            // the cost after one more cast.
            if (this.skill_ != null)
            {
                // 現在のコストを指定
                CurrManaText.text = skill_.cost(castCount_).ToString();

                // 次のコストを指定
                NextManaText.text = skill_.cost(castCount_ + 1).ToString();
            }
        }

        /// <summary>
        /// メッセージを表示する設定
        /// </summary>
        /// <param name="notice">注意文</param>
        /// <param name="grayout">グレーアウトの説明文</param>
        public void SetMessage(string notice, string grayout)
        {
            notice_ = notice;
            grayout_ = grayout;

            // A notice wins when both are set. SetMessage("a", "b") shows "a" in NoticeText and
            // empties CautionText.
            if (notice != null)
            {
                CautionImage.gameObject.SetActive(true);
                CautionText.text = string.Empty;
                NoticeText.text = notice;
            }
            else if (grayout != null)
            {
                CautionImage.gameObject.SetActive(true);
                CautionText.text = grayout;
                NoticeText.text = string.Empty;
            }
            else
            {
                // Only the caution mark object is turned off; CautionText and NoticeText keep
                // their last strings.
                CautionImage.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// 初期化時
        /// </summary>
        void Start()
        {
            // 起きたときにクリック時のイベントを入れる
            GetComponent<Button>().onClick.AddListener(this.OnClick);
        }

        /// <summary>
        /// 更新時
        /// </summary>
        void Update()
        {
            // Nothing happens while skill_ is null. The work then runs once per Setup, because
            // InitializeData raises the flag in the same frame.
            if (!initialized_)
            {
                if (skill_ != null)
                {
                    InitializeData();
                }
            }
        }

        /// <summary>
        /// 情報を初期化する
        /// </summary>
        private void InitializeData()
        {
            // The icon loads across later frames while the texts below are set at once.
            StartCoroutine(this.LoadIcon());

            // 名前を指定
            NameText.text = skill_.name;

            // ルビを指定
            RubyText.text =skill_.ruby;

            // レベルを指定
            LevelText.text = skill_.level.ToString();

            // 説明テキストを指定
            ExplainText.text = this.skill_.formattedExplain;

            // 詠唱回数
            SetCastCount(castCount_);

            // Raised in the same frame as the coroutine start, so Update never begins a second
            // load.
            initialized_ = true;
        }

        /// <summary>
        /// アイコンを読み込み
        /// </summary>
        private IEnumerator LoadIcon()
        {
            // The load callback runs after this yield, so it signals that the icon image is ready,
            // well after the texts were set.
            yield return dmBundleManager.Get().LoadImage("mastericon/", skill_.icon_bundle_name, skill_.icon_asset_name, IconImage, null);

            //--------------------------------------------------------------------
            // 読込完了のコール
            if (callonload_ != null)
            {
                callonload_.Invoke(this);
            }
            //--------------------------------------------------------------------
        }

        /// <summary>
        /// 自分がクリックされたときに呼ばれる
        /// </summary>
        private void OnClick()
        {
            // 操作できなくなっている場合はその場で処理を抜ける
            if (!interactive_)
            {
                // Clicks on a non-interactive row are dropped without calling the click callback.
                return;
            }

            // クリックした時の処理
            if (callonclick_ != null)
            {
                // Passes this row, so one handler can read its skill, sort position and messages.
                callonclick_.Invoke(this);
            }
        }
    };

} // Party
