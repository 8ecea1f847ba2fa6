/*
 * Runs the screen where the player picks characters to consume for corelize. It hooks into a party
 * character list view, filters out boost materials, grays out characters that must not be
 * consumed, keeps the count and the apply button in step with the selection, and switches between
 * daemon, monster and gimmick tabs. Committing the selection runs a coroutine that asks for
 * confirmation, asks again if any character of rarity 4 or higher is included, sends the request
 * behind a loading indicator, shows the result and returns to the alchemy scene. The header shows
 * how many characters of the current kind the player holds against the limit.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

namespace Atelier
{
    /// <summary>
    /// 究極兵器合成の処理
    /// </summary>
    public class dmCorelizeController : MonoBehaviour
    {
        /// <summary>
        /// 究極兵器合成の確認プレハブ
        /// </summary>
        [SerializeField]
        private dmCorelizeConfirmDialog ConfirmDialogPrefab;
        /// <summary>
        /// レア4を素材にするときの確認ビューのプレハブ
        /// </summary>
        [SerializeField]
        private dmCorelizeConfirmRare4Dialog ConfirmRare4DialogPrefab;
        /// <summary>
        /// 究極兵器合成の処理終了にかかるプレハブ
        /// </summary>
        [SerializeField]
        private dmCorelizeResultDialog ResultDialogPrefab;
        /// <summary>
        /// 魔人表示にするタブボタン
        /// </summary>
        [SerializeField]
        private Button TabDaemonButton;
        /// <summary>
        /// モンスター表示にするタブボタン
        /// </summary>
        [SerializeField]
        private Button TabMonsterButton;
        /// <summary>
        /// ギミック表示にするタブボタン
        /// </summary>
        [SerializeField]
        private Button TabGimmickButton;
        /// <summary>
        /// 素材の数を示すテキスト
        /// </summary>
        [SerializeField]
        private TextMeshProUGUI CountText;
        /// <summary>
        /// 合成を実行する決定ボタン
        /// </summary>
        [SerializeField]
        private Button ApplyButton;
        /// <summary>
        /// 決定可能状態にする決定ボタンのスプライト
        /// </summary>
        [SerializeField]
        private Sprite OkButtonSprite;
        /// <summary>
        /// 決定不可能にする決定ボタンのスプライト
        /// </summary>
        [SerializeField]
        private Sprite NgButtonSprite;
        /// <summary>
        /// ヘッダーに表示するテキスト
        /// </summary>
        [SerializeField]
        private TextMeshProUGUI HeaderText;
        [SerializeField]
        private dmLoadingParts Loading;

        // リストビュー
        private Party.dmCharaListView listview;
        /// <summary>
        /// 確認ボタンのイメージ
        /// </summary>
        private Image ApplyButtonImage;

        /// <summary>
        /// Scene to return to, taken from the corelize setting and handed back to the alchemy
        /// setting on leaving, so the alchemy screen keeps its own return target.
        /// </summary>
        private dmSceneController.ISceneSetting previous_scene;

        void Start()
        {
            dmBGM.Get();
            dmSe.Get();

            TabDaemonButton.onClick.AddListener(OnClickDaemonTabButton);
            TabMonsterButton.onClick.AddListener(OnClickMonsterTabButton);
            TabGimmickButton.onClick.AddListener(OnClickGimmickTabButton);

            // The apply button starts disabled, with the NG sprite, until OnListViewChange sees at
            // least one selected character.
            ApplyButtonImage = ApplyButton.GetComponent<Image>();
            ApplyButtonImage.sprite = NgButtonSprite;
            ApplyButton.interactable = false;

            CountText.text = "0";

            var tmp = dmSceneController.Instance.sceneSettting as dmCorelizeSetting;
            // If the scene was not loaded with a corelize setting, previous_scene stays null and
            // is passed on as null.
            if (tmp != null) previous_scene = tmp.previous_scene;
        }

        /// <summary>
        /// パーティ編成のリストビューの始まりに呼び出す処理
        /// </summary>
        /// <param name="listview"></param>
        public void OnListViewStart(Party.dmCharaListView listview)
        {
            // The list view is stored for the tab handlers, SetHeaderText and CorelizeRoutine,
            // which all use it; before this call listview is null.
            this.listview = listview;
            listview.setupcall = listviewSetup;     // 個別セットアップ
            listview.filter = listviewFilter;       // 表示制限
            listview.useSavePathWithLimitter = false;   // モンスター/ギミック内はカーソル位置の保存はしない

            SetHeaderText();
        }

        /// <summary>
        /// パーティ編成のリストビューの選択変更通知
        /// </summary>
        /// <param name="listview"></param>
        /// <param name="item"></param>
        public void OnListViewChange(Party.dmCharaListView listview, Party.dmCharaListItem item)
        {
            // The sprite and the interactable state are switched together, so the button's look
            // always matches whether it can be pressed.
            CountText.text = listview.selectedCharaCount.ToString();

            if (listview.selectedCharaCount > 0)
            {
                ApplyButtonImage.sprite = OkButtonSprite;
                ApplyButton.interactable = true;
            }
            else
            {
                ApplyButtonImage.sprite = NgButtonSprite;
                ApplyButton.interactable = false;
            }
        }

        /// <summary>
        /// パーティ編成のリストビューの最後に呼び出す処理
        /// ここではなく、次の画面に行ってから終了する
        /// </summary>
        /// <param name="result"></param>
        public void OnListViewCommit(Party.dmCharaListResult result)
        {
            // The selection is handed to the coroutine; the scene change happens at its end, not
            // here.
            StartCoroutine(this.CorelizeRoutine(result.select));
        }

        /// <summary>
        /// パーティ編成のリストビューの最後で呼び出される処理
        /// ここではシーンのロードまで行う
        /// </summary>
        /// <param name="result"></param>
        public void OnListViewRollback(Party.dmCharaListResult result)
        {
            // Rolling back leaves without sending any request and returns to alchemy with the same
            // return target.
            dmSceneController.Instance.LoadScene(new dmAlchemySetting(previous_scene));
        }

        /// <summary>
        /// 魔人に切り替える
        /// </summary>
        public void OnClickDaemonTabButton()
        {
            // 魔人にするのでリストを改めて作り直す
            listview.limitter = Party.dmCharaListFilter.Limitter.DaemonOnly;
            // Setting the limitter alone does not refresh the list, so Initialize rebuilds it; the
            // header is refreshed afterwards because its counts depend on the limitter.
            listview.Initialize(false);

            SetHeaderText();
        }

        /// <summary>
        /// モンスターに切り替える
        /// </summary>
        public void OnClickMonsterTabButton()
        {
            // モンスターにするのでリストを改めて作り直す
            listview.limitter = Party.dmCharaListFilter.Limitter.MonsterOnly;
            listview.Initialize(false);

            SetHeaderText();
        }

        /// <summary>
        /// ギミックに切り替える
        /// </summary>
        public void OnClickGimmickTabButton()
        {
            // ギミックにするのでリストを改めて作り直す
            listview.limitter = Party.dmCharaListFilter.Limitter.GimmickOnly;
            listview.Initialize(false);

            SetHeaderText();
        }

        /// <summary>
        /// 表示するリストの設定
        /// </summary>
        /// <param name="item"></param>
        private void listviewSetup(Party.dmCharaListItem item)
        {
            // 素材から除外するキャラか

            // ロック
            if (item.chara.favFlag || item.chara.lockFlag)
            {
                // Runs once per list item. The checks go in order: lock or favourite flag, friend
                // daemon, player favourite, then deck membership. The first match deselects the
                // item if it was chosen and grays it out with a reason label, so an excluded item
                // is never left selected.
                if (item.isChoice) listview.SetChangeItemChoice(item, false);
                item.SetGrayout("ロック");
            }
            // フレンド用か
            else if (dmPlayer.Instance.daemonForFriend == item.chara.characterNo)
            {
                if (item.isChoice) listview.SetChangeItemChoice(item, false);
                item.SetGrayout("フレンド用");
            }
            // 自動ロックのお気に入りマーク
            else if (dmPlayer.Instance.favorite == item.chara.characterNo)
            {
                if (item.isChoice) listview.SetChangeItemChoice(item, false);
                item.SetGrayout("お気に入り");
            }
            else
            {
                // 編成されたキャラか
                foreach (var party in dmPlayer.Instance.deck)
                {
                    // One matching deck is enough; the method returns at once so the gray-out is
                    // not cleared further down.
                    if (party.ContainsCharacter(item.chara))
                    {
                        if (item.isChoice) listview.SetChangeItemChoice(item, false);
                        item.SetGrayout("編成中");
                        return;
                    }
                }

                // グレー状態解除
                if (!item.isLimitGrayout)
                {
                    // The gray-out is cleared only when the list did not gray the item for its own
                    // limit, so a character that is no longer excluded becomes selectable again.
                    item.SetGrayout(null);
                }
            }
        }

        /// <summary>
        /// 強化素材以外を表示
        /// </summary>
        /// <param name="chara"></param>
        /// <returns></returns>
        bool listviewFilter(dmCharacter chara)
        {
            // Returning true keeps a character in the list, so boost materials are never offered
            // here.
            return !chara.elem.isBoostMaterial;
        }

        /// <summary>
        /// 究極兵器合成の確認と、ビューを表示する
        /// </summary>
        /// <param name="charas"></param>
        /// <returns></returns>
        System.Collections.IEnumerator CorelizeRoutine(System.Collections.Generic.List<dmCharacter> charas)
        {
            // The list and the apply button stay locked for the whole routine and are unlocked
            // only on the two cancel paths; on success the scene changes instead.
            listview.interactive = false;
            ApplyButton.interactable = false;

            var canvas = GameObject.Find("Canvas").GetComponent<RectTransform>();

            var dialog = GameObject.Instantiate(ConfirmDialogPrefab, canvas);
            dialog.Setup(charas, charas.Count);

            while (!dialog.done) yield return null;

            // The first dialog is closed on both paths before anything else is shown.
            if (!dialog.apply)
            {
                dialog.Close();
                ApplyButton.interactable = true;
                listview.interactive = true;
                yield break;
            }
            dialog.Close();

            bool rare4 = false;
            foreach (dmCharacter chara in charas)
            {
                // One character at rarity 4 or more is enough to require the second confirmation.
                // Example: rarities 2, 3 and 4 trigger it; 2 and 3 alone do not.
                if (chara.elem.rarity >= 4)
                {
                    rare4 = true;
                    break;
                }
            }
            if (rare4)
            {
                var dialog2 = GameObject.Instantiate(ConfirmRare4DialogPrefab, canvas);

                while (!dialog2.done) yield return null;

                dialog2.Close();
                if (!dialog2.apply)
                {
                    ApplyButton.interactable = true;
                    listview.interactive = true;
                    yield break;
                }
            }

            // 錬金Apiを叩く
            Loading.Open();
            // The routine waits for the request to finish before closing the loading indicator;
            // the result dialog then receives the same list of characters.
            yield return Api.CallApi.Call<Api.Alchemy.Corelize>(new Api.Alchemy.Corelize(charas));
            Loading.Close();

            // 結果を表示する
            var result = GameObject.Instantiate(ResultDialogPrefab, canvas);
            result.Setup(charas);

            while (!result.done) yield return null;

            result.Close();
            // After the result dialog is dismissed, the alchemy scene is loaded again with the
            // original return target.
            dmSceneController.Instance.LoadScene(new dmAlchemySetting(previous_scene));
        }

        /// <summary>
        /// ヘッダーに表示する所持数を設定する
        /// </summary>
        private void SetHeaderText()
        {
            // Both are needed, since listview supplies the current tab and HeaderText is the
            // output; before OnListViewStart this returns without doing anything.
            if (listview == null || HeaderText == null) return;

            // 拡張数のデータがない場合はリクエストを送る
            if (dmPlayer.Instance.expand == null)
            {
                // When the expansion limits are not loaded yet, they are requested and this method
                // runs again from the reply callback, whatever the status.
                Api.CallApi.Call<Api.My.Expand>(this, new Api.My.Expand(), (api, status) =>
                {
                    SetHeaderText();
                });
                return;
            }

            // タイトルに表示する数の計算
            int currentNum = 0;
            int maxNum = 0;
            string name = string.Empty;
            switch (listview.limitter)
            {
                case Party.dmCharaListFilter.Limitter.DaemonOnly:       // 魔人
                    name = "魔人";
                    currentNum = CalcNum(dmElementData.ElementType.Daemon);
                    maxNum = dmPlayer.Instance.expand.daemon;
                    break;
                case Party.dmCharaListFilter.Limitter.MonsterOnly:      // モンスター
                    name = "モンスター";
                    currentNum = CalcNum(dmElementData.ElementType.Monster);
                    maxNum = dmPlayer.Instance.expand.monster;
                    break;
                case Party.dmCharaListFilter.Limitter.GimmickOnly:      // ギミック
                    name = "ギミック";
                    currentNum = CalcNum(dmElementData.ElementType.Gimmick);
                    maxNum = dmPlayer.Instance.expand.gimmick;
                    break;
            }

            // Example: holding 12 monsters with a limit of 10 shows the 12 in red, while 8 of 10
            // stays plain. For a limitter other than the three tabs, the name stays empty and both
            // numbers are 0.
            string txt = string.Format("{0}所持数:{1}/{2}", name, currentNum, maxNum);
            if (currentNum > maxNum) txt = string.Format("{0}所持数:<color=red>{1}</color>/{2}", name, currentNum, maxNum);
            HeaderText.text = txt;
        }

        /// <summary>
        /// タイプごとのキャラの所持数
        /// </summary>
        /// <param name="elemtype"></param>
        /// <returns></returns>
        private int CalcNum(dmElementData.ElementType elemtype)
        {
            int num = 0;

            // Counts every character the player holds of the given type, including ones that are
            // grayed out or excluded from the list.
            foreach (var chara in dmPlayer.Instance.characters)
            {
                if (chara.Value.elemtype == elemtype)
                {
                    num++;
                }
            }
            return num;
        }
    }
}
