/*
 * Builds the quest-clear summary dialog: title and caption, the maso earned in this play, the new
 * maso total, and three reward lists. The lists are first-clear rewards, challenge rewards and
 * drops, instantiated from prefabs under their content transforms. All work runs in Start from
 * dmQuest.Instance, where degree holds the reward definitions and WinResult holds what this play
 * granted. Earned maso starts from the degree's maso and adds maso items found among the drops,
 * among first-clear rewards granted now, and among challenge rewards whose two flags are both set.
 * When an open event matches the quest, drops switch to the bonus prefab with a per-drop bonus
 * count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Quest
{
    /// <summary>
    /// リザルト２クエスト情報確認ダイアログ
    /// </summary>
    public class dmResult2Dialog : MonoBehaviour
    {
        // タイトル部分
        public TextMeshProUGUI TitleText;
        public TextMeshProUGUI CaptionText;

        // マソ部分
        public TextMeshProUGUI AcquireMasoText;
        public TextMeshProUGUI TotalMasoText;

        // 効果説明
        public RectTransform FirstClearContent;
        public RectTransform ChallengeContent;
        public RectTransform DropRewardContent;

        // 効果説明で使用するプレハブ
        public GameObject ItemPrefab;
        public GameObject DropPrefab;

        // 消すための処理
        public Button ClickTarget;

        // アイテムのフレームに使用する画像情報データセット
        public dmItemFrameResource frameResource;

        // 終了フラグ
        bool done_ = false;

        // 各種アクセサ
        public bool done { get { return done_; } }

        /// <summary>
        /// 配列の安全な取得
        /// </summary>
        /// <typeparam name="Type"></typeparam>
        /// <param name="list"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        Type SafeArrayAt<Type>(List<Type> list, int index)
        {
            // Only the upper bound is checked; callers here pass indexes from 0 upward. A missing
            // entry returns default, which is false for the bool lists, so a short flag list reads
            // as not set.
            if (list == null) return default(Type);

            if( index < list.Count )
            {
                return list[index];
            }
            else
            {
                return default(Type);
            }
        }

        // Start is called before the first frame update
        void Start()
        {
            ClickTarget.onClick.AddListener(OnClick);

            dmQuest quest = dmQuest.Instance;

            // マソの積算
            int sumMaso = quest.degree.maso;

            // ドロップアイテムで加算されるやつがあるか確認
            foreach (var drop in quest.WinResult.drops)
            {
                // A drop counts only when its genre is Item and its number equals the MASO item
                // number; other genres with the same number are skipped.
                if (drop.genre == RewardGenre.Item && drop.no == dmItemDataSet.MASO)
                {
                    sumMaso += drop.number;
                }
            }

            // 効果表示の生成（初回は作成前のフラグで判別することに注意）
            bool firstClearFlag = quest.WinResult.firstClearFee;
            // Every first-clear reward is always listed. firstClearFee is true when the first-clear
            // reward is granted in this play; otherwise the last Setup argument marks it as already
            // acquired, and its maso is not added.
            for (int i = 0; i < quest.degree.firstClearFees.fees.Count; i++)
            {
                GameObject g = Instantiate(ItemPrefab, FirstClearContent);
                dmItemMaterialSmall m = g.GetComponent<dmItemMaterialSmall>();
                m.Setup(quest.degree.firstClearFees.fees[i], frameResource, false, !firstClearFlag);
                m.SetOnDetailDialog();

                // ドロップアイテムで加算されるやつがあるか確認
                if (firstClearFlag
                    && quest.degree.firstClearFees.fees[i].genre == RewardGenre.Item
                    && quest.degree.firstClearFees.fees[i].no == dmItemDataSet.MASO)
                {
                    sumMaso += quest.degree.firstClearFees.fees[i].number;
                }
            }

            // 効果表示の生成（初回かどうかはチャレンジクリア配列のboolを参照して取っているので、
            // 初回かどうかは直前の配列のboolを落としておく必要がある。
            for (int i = 0; i < quest.degree.challenges.Count; i++)
            {
                // challengeFlag means challenge i is satisfied in this play. Maso is added only
                // when preFirstFlag is also true. When challengeFlag is true but preFirstFlag is
                // false, the last Setup argument is true, marking the reward as already acquired,
                // the same way the first-clear rewards use it.
                bool challengeFlag = SafeArrayAt(quest.WinResult.challenges, i);
                bool preFirstFlag = SafeArrayAt(quest.WinResult.firstChallenges, i);

                GameObject g = Instantiate(ItemPrefab, ChallengeContent);
                dmItemMaterialSmall m = g.GetComponent<dmItemMaterialSmall>();
                // Only fees[0] is displayed, so each challenge needs at least one fee, while the
                // maso sum below walks every fee.
                m.Setup(quest.degree.challenges[i].fees[0], frameResource, !challengeFlag, (challengeFlag && !preFirstFlag));
                m.SetOnDetailDialog();

                // ドロップアイテムで加算されるやつがあるか確認
                if (preFirstFlag)
                {
                    if (challengeFlag)
                    {
                        foreach (var fee in quest.degree.challenges[i].fees)
                        {
                            if (fee.genre == RewardGenre.Item
                                && fee.no == dmItemDataSet.MASO)
                            {
                                sumMaso += fee.number;
                            }
                        }
                    }
                }
            }

            // タイトルと名称
            TitleText.text = quest.spec.nameWithDegree(quest.degree);
            CaptionText.text = quest.spec.caption;

            // マソ
            AcquireMasoText.text = sumMaso.ToString();
            // The total is taken from the result's maso point value rather than computed from
            // sumMaso.
            TotalMasoText.text = quest.WinResult.point.maso.ToString();

            // ドロップアイテムの位置調整と個数配列生成の初期化
            {
                dmSpecialEventData specialEvent;
                HashSet<int> useCharacters;
                HashSet<int> setCharacters;
                int useFriendCharacter;
                int setFriendCharacter;
                // usewBonus is true only when an open event matches; only in that case are
                // specialEvent and the character sets filled in.
                bool usewBonus = MakeDropBonusTable(quest, out specialEvent, out useCharacters, out setCharacters, out useFriendCharacter, out setFriendCharacter);

                GameObject itemPrefab = ItemPrefab;
                int padding = 10;
                int spacing = 0;
                // In bonus mode the vertical cell spacing becomes 50 and the bottom padding 40;
                // otherwise they are 10 and 0.
                if (usewBonus)
                {
                    itemPrefab = DropPrefab;
                    padding = 50;
                    spacing = 40;
                }
                {
                    var layout = DropRewardContent.GetComponent<GridLayoutGroup>();
                    // Without a GridLayoutGroup the spacing and padding are left as they are, but
                    // the drops below are still created.
                    if (layout != null)
                    {
                        // spacing is a Vector2 struct, so the edited copy must be assigned back
                        // before it takes effect.
                        var v = layout.spacing;
                        var p = layout.padding;
                        v.y = padding;
                        p.bottom = spacing;
                        layout.spacing = v;
                        layout.padding = p;
                    }
                }

                // ドロップ品表示
                foreach (var drop in quest.WinResult.drops)
                {
                    GameObject g = Instantiate(itemPrefab, DropRewardContent);
                    if (usewBonus)
                    {
                        // The bonus is computed per drop from the event plus the used and set
                        // characters recorded for this win.
                        int bonus = specialEvent.CalcBonusDrop(drop, useCharacters, setCharacters, useFriendCharacter, setFriendCharacter);
                        dmDropMaterialSmall m =g.GetComponent<dmDropMaterialSmall>();
                        m.Setup(drop, bonus, frameResource, false, false);
                        m.SetOnDetailDialog();
                    }
                    else
                    {
                        dmItemMaterialSmall m = g.GetComponent<dmItemMaterialSmall>();
                        m.Setup(drop, frameResource, false);
                        m.SetOnDetailDialog();
                    }
                }
            }
        }

        /// <summary>
        /// The first open event whose specialModel equals the quest's one is taken. With no match,
        /// the method returns false and the outputs are null and zero. With a match, the WinStat
        /// character lists are copied into new HashSets, so duplicate ids collapse into one.
        /// </summary>
        bool MakeDropBonusTable(dmQuest quest, out dmSpecialEventData specialEvent, out HashSet<int> useCharacters, out HashSet<int> setCharacters, out int useFriendCharacter, out int setFriendCharacter)
        {
            // 実施されているイベントを検索してイベントがあったら取得する
            specialEvent = null;
            foreach (var open in dmPlayer.Instance.openEvents)
            {
                if (quest.spec.specialModel == open.specialModel)
                {
                    specialEvent = open.spec;
                    break;
                }
            }

            // イベントが無いのでそのまま抜ける
            if (specialEvent == null)
            {
                useCharacters = null;
                setCharacters = null;
                useFriendCharacter = 0;
                setFriendCharacter = 0;
                return false;
            }

            // イベントあったのでデータ作成
            useCharacters = new HashSet<int>(quest.WinStat.useCharacters);
            setCharacters = new HashSet<int>(quest.WinStat.setCharacters);
            useFriendCharacter = quest.WinStat.useFriendCharacter;
            setFriendCharacter = quest.WinStat.setFriendCharacter;
            return true;
        }

        // Update is called once per frame
        void Update()
        {

        }

        void OnClick()
        {
            done_ = true;
        }
    }
}
