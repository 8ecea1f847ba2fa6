/*
 * Shows one randomly chosen retire tip as a title and body, and sets done when ClickTarget is
 * clicked. Tips come from dmTipsDataSet's QuestRetire genre. If that genre reports zero entries,
 * or the chosen lookup returns nothing, a built-in table is used instead.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Quest
{
    public class dmRetireTipsDialog : MonoBehaviour
    {
        public TextMeshProUGUI TitleText;
        public TextMeshProUGUI BodyText;
        public Button ClickTarget;

        bool done_ = false;

        public bool done { get { return done_; } }

        // Start is called before the first frame update
        void Start()
        {
            string title;
            string body;
            GetTips(out title, out body);
            TitleText.text = title;
            BodyText.text = body;

            ClickTarget.onClick.AddListener(OnClick);
        }

        /// <summary>
        /// Entries alternate title and body, so an even index is a title and the next index is its
        /// body; the array length must stay even.
        /// </summary>
        static string[] tipsTexts = new string[] {
            "属性相性に注意しよう", "相手に有利な属性のキャラクターを編成して挑んでみてはいかがでしょうか。",
            "LVを上げて挑もう", "少しLVを上げるだけでも展開が大きく変わることもあります。こまめなLVをしましょう。",
            "マスタースキルを活用しよう", "マスタースキルは戦局を大きく有利にするポテンシャルを秘めています。うまく活用しましょう。",
            "ギミックを活用しよう", "一見地味なギミックですが、使い方次第で戦いは大きく有利になります。",
            "アクティブスキルを使おう", "アクティブスキルには一撃で戦局をひっくり返すほどの力があります。積極的に使いましょう。",
            "コンティニュー", "どうしても阻止できないクエストは、コンティニューを使ってクリアするのも手です。",
            "準備時間を活用しよう", "準備時間中にモンスターをできるだけ召喚しておくと、かなり有利になりますよ。",
            "制限時間に気をつけよう", "のんびり冒険者を撃退していると、はぐれ勇者がやってきてしまいます。時には強引にでも素早く撃退する必要があります。",
            "役割を使い分けよう", "耐久力があるキャラクターと遠距離攻撃ができるキャラクターを組み合わせて効率的にダメージを与えるなど、自分だけの使い分けを考えましょう。",
            "残りマナに注意しよう", "マナを使いすぎると、いざという時に挽回が効かなくなる場合も。マナの消費は計画的に。",
            "障害物の配置を利用しよう", "クエストによっては、障害物の配置を利用して一本道に罠を置くなど、有利な戦術があります。",
            };

        public static void GetTips(out string title, out string body)
        {
            var count = dmTipsDataSet.GetTipsMaxNo(dmTipsData.Genre.QuestRetire);
            if (count == 0)
            {
                GetDefaultTips(out title, out body);
                return;
            }

            // Random.Range with ints excludes the upper bound, so numbers 0 to count-1 are picked.
            var tips = dmTipsDataSet.GetTips(dmTipsData.Genre.QuestRetire, UnityEngine.Random.Range(0, count));
            var enumerator = tips.GetEnumerator();
            // Only the first tip returned for that number is used; an empty result falls back to
            // the built-in table.
            var tip = enumerator.MoveNext() ? enumerator.Current : null;
            if (tip != null)
            {
                title = tip.title;
                body = tip.body;
            }
            else
            {
                GetDefaultTips(out title, out body);
            }
        }

        public static void GetDefaultTips(out string title, out string body)
        {
            // With the 22 entries above there are 11 pairs, so rand is 0 to 10. For example, rand
            // 3 reads the title at index 6 and the body at index 7.
            int rand = UnityEngine.Random.Range(0, tipsTexts.Length / 2);
            title = tipsTexts[rand * 2];
            body = tipsTexts[rand * 2 + 1];
        }

        void OnClick()
        {
            done_ = true;
        }
    }
}
