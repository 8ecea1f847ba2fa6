/*
 * Drives the character sell screen. Start resets the totals and the UI, and it reads the return
 * scene from dmSellSetting. The character list view calls the OnListView* methods: Start registers
 * the grayout callback and fills the header, and Update runs once per toggled item to keep the
 * price, count and per-rarity mana stone totals in step. Commit runs SellRoutine, which shows the
 * confirmations, makes the sell call and shows the result. Rollback goes back to the alchemy
 * scene. The tab buttons change the list filter and recompute the header, so they need
 * OnListViewStart to have run first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using Api;

namespace Atelier {
    /* 売却 */
    public class dmSellController : MonoBehaviour {
        [SerializeField] private Button TabDaemonButton;
        [SerializeField] private Button TabMonsterButton;
        [SerializeField] private Button TabGimmickButton;
        [SerializeField] private TextMeshProUGUI GetMasoText;
        [SerializeField] private TextMeshProUGUI[] ManaStoneTexts;
        [SerializeField] private Button ApplyButton;
        [SerializeField] private Sprite OkButtonSprite;
        [SerializeField] private Sprite NgButtonSprite;
        [SerializeField] private dmSellConfirmDialog SellConfirmDialogPrefab;
        [SerializeField] private dmSellConfirmRare4Dialog SellConfirmRare4DialogPrefab;
        [SerializeField] private dmSellResultDialog SellResultDialogPrefab;
        [SerializeField] private dmLoadingParts Loading;
        [SerializeField] private TextMeshProUGUI HeaderText;

        private Party.dmCharaListView listview;
        private dmSellCharaTable selltable;
        /// <summary>
        /// Selected non-boost-material characters counted per rarity at index rarity-1, with higher
        /// rarities folded into the last slot; OnListViewUpdate writes ManaStoneTexts[i] for all
        /// five, so that array needs at least five entries.
        /// </summary>
        private int[] manastones = new int[5];
        private Image ApplyButtonImage;
        /// <summary>
        /// Running sums kept by adding or subtracting per toggle, never recomputed from the
        /// selection; sellcount counts every selected item, boost materials included.
        /// </summary>
        private int sellprice;
        private int sellcount;
        /// <summary>
        /// Set only when the scene was opened with a dmSellSetting, otherwise null; handed to
        /// dmAlchemySetting on every exit path.
        /// </summary>
        private dmSceneController.ISceneSetting previous_scene;
        /// <summary>
        /// Loaded only inside SellRoutine, after the sell call, so the clip is ready before the
        /// result dialog plays it.
        /// </summary>
        private dmAudioResourceData sell_se = new dmAudioResourceData("se/", "sell.bundle", "sell.wav");



        private void Start() {
            dmBGM.Get();
            dmSe.Get();

            TabDaemonButton.onClick.AddListener(this.OnClickDaemonTabButton);
            TabMonsterButton.onClick.AddListener(this.OnClickMonsterTabButton);
            TabGimmickButton.onClick.AddListener(this.OnClickGimmickTabButton);
            GetMasoText.color = new Color(0.33333334f, 1.0f, 0.0f);
            GetMasoText.text = "0";
            selltable = dmParams.SellCharaTable();
            sellprice = 0;
            // Selling stays disabled until OnListViewUpdate sees at least one selected item.
            ApplyButton.interactable = false;
            ApplyButtonImage = ApplyButton.GetComponent<Image>();
            ApplyButtonImage.sprite = NgButtonSprite;

            foreach (var text in ManaStoneTexts) {
                text.text = "0";
            }

            // The as-cast gives null for any other setting type, leaving previous_scene unset.
            var setting = dmSceneController.Instance.sceneSettting as dmSellSetting;
            if (setting != null) {
                this.previous_scene = setting.previous_scene;
            }
        }

        /// <summary>
        /// Does nothing until OnListViewStart has stored the list view. If the storage caps are not
        /// known yet, it requests them and calls itself again from the callback, which takes the
        /// display branch once dmPlayer.Instance.expand is filled.
        /// </summary>
        private void SetHeaderText() {
            if (this.listview == null) {
                return;
            }

            if (dmPlayer.Instance.expand == null) {
                CallApi.Call(this, new Api.My.Expand(), (Api.My.Expand api, Status status) => {
                    this.SetHeaderText();
                }, null);
            } else {
                var num = 0;
                var norm = 0;
                var nowtype = string.Empty;
                // A limitter other than the three tabs leaves the type empty and shows 0/0.
                switch (this.listview.limitter) {
                case Party.dmCharaListFilter.Limitter.DaemonOnly:
                    nowtype = "魔人";
                    num = this.CalcNum(dmElementData.ElementType.Daemon);
                    norm = dmPlayer.Instance.expand.daemon;
                    break;
                case Party.dmCharaListFilter.Limitter.MonsterOnly:
                    nowtype = "モンスター";
                    num = this.CalcNum(dmElementData.ElementType.Monster);
                    norm = dmPlayer.Instance.expand.monster;
                    break;
                case Party.dmCharaListFilter.Limitter.GimmickOnly:
                    nowtype = "ギミック";
                    num = this.CalcNum(dmElementData.ElementType.Gimmick);
                    norm = dmPlayer.Instance.expand.gimmick;
                    break;
                }
                var text = string.Format("{0}所持数:{1}/{2}", nowtype, num, norm);
                // Owning more than the cap wraps the count in a red color tag, e.g. 52 monsters
                // with a cap of 50; exactly 50/50 stays plain.
                if (num > norm) {
                    text = string.Format("{0}所持数:<color=red>{1}</color>/{2}", nowtype, num, norm);
                }
                this.HeaderText.text = text;
            }
        }

        /// <summary>
        /// Counts every owned character of the type by a linear scan of
        /// dmPlayer.Instance.characters, whatever the list filter shows.
        /// </summary>
        private int CalcNum(dmElementData.ElementType elemtype) {
            var result = 0;
            foreach (var chara in dmPlayer.Instance.characters) {
                if(chara.Value.elemtype == elemtype) {
                    ++result;
                }
            }
            return result;
        }

        /* リストビューのStart群がここから始まる */
        public void OnListViewStart(Party.dmCharaListView listview) {
            this.listview = listview;
            listview.setupcall = this.listviewSetup;
            listview.useSavePathWithLimitter = false;
            this.SetHeaderText();
        }

        /* リストビューのUpdate群がここから始まる */
        public void OnListViewUpdate(Party.dmCharaListView listview, Party.dmCharaListItem item) {
            //マナストーン(報酬)の選択と数のインクリメントとデクリメント
            var point = this.selltable[item.chara.elem.rarity];
            // Rarity 3 maps to slot 2; rarity 7 gives 6, which is clamped to slot 4.
            var midx = item.chara.elem.rarity - 1;
            if(midx >= manastones.Length) {
                midx = manastones.Length - 1;
            }

            // isChoice already holds the new state, so selecting adds and deselecting subtracts;
            // the totals stay right only if each call matches exactly one toggle.
            if (item.isChoice) {
                this.sellprice += point;
                //限界突破素材は除外
                if(!item.chara.elem.isBoostMaterial) {
                    this.manastones[midx]++;
                }
                this.sellcount++;
            } else {
                this.sellprice -= point;
                //限界突破素材は除外
                if (!item.chara.elem.isBoostMaterial) {
                    this.manastones[midx]--;
                }
                this.sellcount--;
            }
            // "#,0" adds thousands separators, e.g. 12345 becomes "12,345".
            this.GetMasoText.text = this.sellprice.ToString("#,0");
            for (var i = 0; i < this.manastones.Length; ++i) {
                this.ManaStoneTexts[i].text = this.manastones[i].ToString();
            }
            // The apply button and its sprite follow the selection count, so deselecting the last
            // item disables selling again.
            if (this.sellcount > 0) {
                this.ApplyButton.interactable = true;
                this.ApplyButtonImage.sprite = OkButtonSprite;
            } else {
                this.ApplyButton.interactable = false;
                this.ApplyButtonImage.sprite = NgButtonSprite;
            }
        }

        public void OnListViewCommit(Party.dmCharaListResult result) {
            this.StartCoroutine(this.SellRoutine());
        }

        public void OnListViewRollback(Party.dmCharaListResult result) {
            dmSceneController.Instance.LoadScene(new dmAlchemySetting(this.previous_scene));
        }

        public void OnClickDaemonTabButton() {
            this.listview.limitter = Party.dmCharaListFilter.Limitter.DaemonOnly;
            this.listview.Initialize();
            this.SetHeaderText();
        }

        public void OnClickMonsterTabButton() {
            this.listview.limitter = Party.dmCharaListFilter.Limitter.MonsterOnly;
            this.listview.Initialize();
            this.SetHeaderText();
        }

        public void OnClickGimmickTabButton() {
            this.listview.limitter = Party.dmCharaListFilter.Limitter.GimmickOnly;
            this.listview.Initialize();
            this.SetHeaderText();
        }


        /* リストビューで表示するアイテムのグレイアウト状態を設定する */
        private void listviewSetup(Party.dmCharaListItem item) {
            if (item.chara.favFlag || item.chara.lockFlag) {
                if (item.isChoice) {
                    listview.SetChangeItemChoice(item, false);
                }
                item.SetGrayout("ロック");
            } else if (dmPlayer.Instance.daemonForFriend == item.chara.characterNo) {
                if (item.isChoice) {
                    listview.SetChangeItemChoice(item, false);
                }
                item.SetGrayout("フレンド用");
            } else if (dmPlayer.Instance.favorite == item.chara.characterNo) {
                if (item.isChoice) {
                    listview.SetChangeItemChoice(item, false);
                }
                item.SetGrayout("お気に入り");
            } else {
                foreach (var deck in dmPlayer.Instance.deck) {
                    if (deck.ContainsCharacter(item.chara)) {
                        if (item.isChoice) {
                            listview.SetChangeItemChoice(item, false);
                        }
                        item.SetGrayout("編成中");
                        // Returning at the first deck that holds the character skips the other
                        // decks and the grayout clearing below.
                        return;
                    }
                }
                // Items under a limit grayout keep it; only the others have their grayout cleared.
                if (!item.isLimitGrayout) {
                    item.SetGrayout(null);
                }
            }
        }

        /// <summary>
        /// Runs the sale in steps: confirmation, an extra confirmation for rarity 4 or higher, the
        /// API call with a loading indicator, the result dialog, then a return to alchemy. Each
        /// dialog is polled every frame through its done flag.
        /// </summary>
        private IEnumerator SellRoutine() {
            // 確認画面表示
            var charas = listview.selectedCharas;
            // Dialogs are parented to the GameObject named "Canvas".
            var canvas = GameObject.Find("Canvas").GetComponent<RectTransform>();
            var confirm = Instantiate(this.SellConfirmDialogPrefab, canvas);
            confirm.Setup(charas, this.manastones, this.sellprice, this.sellcount);
            while (!confirm.done) {
                yield return null;
            }
            confirm.Close();
            // Cancelling ends the routine and keeps the screen and its selection as they are.
            if (!confirm.apply) {
                yield break;
            }

            // レア度4以上が含まれる場合の確認処理
            bool include_rare4 = false;
            // Any one selected character of rarity 4 or higher is enough to require the second
            // confirmation.
            foreach (var chara in charas) {
                if(chara.elem.rarity >= 4) {
                    include_rare4 = true;
                }
            }
            if (include_rare4) {
                var confirm2 = Instantiate(this.SellConfirmRare4DialogPrefab, canvas);
                while (!confirm2.done) {
                    yield return null;
                }
                confirm2.Close();
                if (!confirm2.apply) {
                    yield break;
                }
            }

            // ローディング開始
            Loading.Open();
            yield return CallApi.Call(new Api.Alchemy.Sell(charas));
            yield return sell_se.Load();
            Loading.Close();

            // 売却結果表示
            var result = Instantiate(this.SellResultDialogPrefab, canvas);
            // The result shows the totals gathered before the sale, not values returned by the
            // call.
            result.Setup(this.sellcount, this.sellprice, this.manastones);
            dmSe.Instance.Play(sell_se.clip);
            while (!result.done) {
                yield return null;
            }
            result.Close();

            // 錬金メニュートップに戻る
            dmSceneController.Instance.LoadScene(new dmAlchemySetting(this.previous_scene));
        }
    }
}
