/*
 * Drives the premium summon panel in the lobby. It chooses characters to feature, cycles them
 * through a preview showing sprite, 3D model, skills and rarity, and picks which summon buttons
 * appear. Setup builds the pickup list from explicit pickups or from high-rarity characters, then
 * chooses a layout: notice text, scrolling strip, explain text, or no window. Timed coroutines
 * rotate the featured character and replay the model's attack timeline. They run on the dmLobby
 * object, so they are stopped through it. ListupButtons selects the buttons, and Setup routes each
 * one to the ten, one or day-once slot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Summon {

	public class dmLobbyPremium : MonoBehaviour {

        /// <summary>
        /// Holds the preview widgets and the assets loaded for the featured character. Setup loads
        /// sprite, model and skill text together; Reset destroys the loaded model and hides the
        /// preview.
        /// </summary>
        [Serializable]
        public class PickupData {

            public Image CharaImage;
            public GameObject CharaModel;
            public GameObject CharaSkill;
            public TextMeshProUGUI CharaName;
            public RectTransform RarityStars;
            public dmSkillBox ActiveSkill;
            public dmSkillBox PassiveSkill;
            public TextMeshProUGUI FlavorText;
            public Image AttackIconImage;
            public Sprite AttackIconSprite;
            public Sprite HealIconSprite;
            private GameObject charaModel_;
            private Sprite charaSprite_;
            /// <summary>
            /// Original local position of the image's parent, captured on the first sprite setup so
            /// that later offsets are never stacked.
            /// </summary>
            private Vector3? charaImagePos_;
            /// <summary>
            /// Requested model visibility. Setup applies it, and the delayed show checks it again.
            /// </summary>
            private bool modelVisible_ = true;

            public void Setup(dmElementData spec) {
                SetupCharaSprite(spec);
                SetupCharaModel(spec);
                SetupCharaSkill(spec);

                CharaModel.SetActive(modelVisible_);
                CharaSkill.SetActive(true);
            }

            public void SetModelVisible(bool value) {
                modelVisible_ = value;
                if(value) {
                    // Showing waits 0.6 seconds and only happens if the request still stands then;
                    // hiding is immediate. The wait runs as a coroutine on the CharaImage
                    // component.
                    CharaImage.StartCoroutine(WaitForModelVisible());
                } else {
                    CharaModel.SetActive(false);
                }
            }

            private IEnumerator WaitForModelVisible() {
                yield return new WaitForSeconds(0.6f);
                if(modelVisible_ && !CharaModel.activeSelf) {
                    CharaModel.SetActive(true);
                }
            }

            public void Reset() {
                if(charaModel_ != null) {
                    GameObject.Destroy(charaModel_);
                    charaModel_ = null;
                }
                if(CharaImage) { CharaImage.gameObject.SetActive(false); }
                if(CharaModel) { CharaModel.SetActive(false); }
                if(CharaSkill) { CharaSkill.SetActive(false); }
            }

            private void SetupCharaSprite(dmElementData spec) {

                // A missing bundle or texture hides the image and leaves the previous sprite and
                // position as they were.
                AssetBundle bundle = dmBundleManager.Get().GetBundle("chara/", spec.graphic_bundle_path("Nor"));
                if(bundle == null) {
                    CharaImage.gameObject.SetActive(false);
                    return;
                }

                Texture2D asset = bundle.LoadAsset<Texture2D>(spec.graphic_asset_path("Nor"));
                if(asset == null) {
                    CharaImage.gameObject.SetActive(false);
                    return;
                }

                // The previous sprite is destroyed only after the new one is assigned, so the
                // image never refers to a destroyed sprite.
                Sprite old = charaSprite_;

                charaSprite_ = Sprite.Create(asset, new Rect(0, 0, asset.width, asset.height), Vector2.zero);
                CharaImage.sprite = charaSprite_;
                CharaImage.gameObject.SetActive(true);

                if(charaImagePos_ == null) {
                    charaImagePos_ = CharaImage.transform.parent.localPosition;
                }
 
                 // Non-character elements are drawn smaller and higher. For example, with a cached
                 // y of 100, the parent moves to y 150 at scale 0.7; a following character
                 // restores y 100 at scale 1.
                 if(spec.type != dmElementData.ElementType.Character) {
                    Vector3 pos = charaImagePos_.Value;
                    pos.y += 50f;
                    CharaImage.transform.parent.localPosition = pos;

                    CharaImage.transform.parent.localScale = new Vector3(0.7f, 0.7f, 0.7f);
                } else {
                    CharaImage.transform.parent.localPosition = charaImagePos_.Value;
                    CharaImage.transform.parent.localScale = new Vector3(1f, 1f, 1f);
                }

                if(old != null) {
                    GameObject.Destroy(old);
                }
            }

            private void SetupCharaModel(dmElementData spec) {
                // The previous model is destroyed first, so at most one instance sits under
                // CharaModel. If the prefab is missing, the slot stays empty and isLoadCharaModel
                // reports false.
                if(charaModel_ != null) {
                    GameObject.Destroy(charaModel_);
                    charaModel_ = null;
                }
                    
                GameObject prefab = dmBundleManager.Get().GetPrefab("model/", spec.bundle, spec.prefab);
                if(prefab != null) {
                    charaModel_ = GameObject.Instantiate(prefab, CharaModel.transform);
                }
            }

            private void SetupCharaSkill(dmElementData spec) {
                CharaName.text = spec.name;

                // 攻撃タイプ
                if(spec.attackData != null) {
                    AttackIconImage.sprite = spec.attackData.isHealing ? HealIconSprite : AttackIconSprite;
                }

                // Stars are preplaced children toggled by index. With five stars and rarity 3,
                // children 0 to 2 are shown.
                for(int i=0; i<RarityStars.childCount; i++) {
                    RarityStars.GetChild(i).gameObject.SetActive(i < spec.rarity);
                }

                ActiveSkill.Set(spec.activeSkill, true);

                // Only the first passive skill is displayed.
                if(spec.passiveSkills != null && spec.passiveSkills.Count > 0) {
                    PassiveSkill.Set(spec.passiveSkills[0], true);
                } else {
                    PassiveSkill.Reset();
                }

                // Flavor text appears only for elements with neither an active nor a passive
                // skill. For a Gimmick with attack data, the explain string is first formatted
                // with its abilities.
                if(spec.activeSkill == null && (spec.passiveSkills == null || spec.passiveSkills.Count == 0)) {
                    string exstr = spec.explain;
                    if(spec.type == dmElementData.ElementType.Gimmick && spec.attackData != null) {
                        exstr = dmAbilityData.FormatString(exstr, spec.attackData.abilities, 1, 100);
                    }
                    if(FlavorText != null) {
                        FlavorText.text = exstr;
                    }
                } else if (FlavorText != null) {
                    FlavorText.text = string.Empty;
                }
            }

            public bool isLoadCharaModel {
                get { return charaModel_ != null; }
            }

            public float attackPlayableDuration {
                get { return GetAttackPlayableDuration(); }
            }

            public void PlayAttack() {
                if(charaModel_ == null) {
                    return;
                }

                UnityEngine.Playables.PlayableDirector director = charaModel_.GetComponent<UnityEngine.Playables.PlayableDirector>();
                if(director != null) {
                    // Hold keeps the timeline on its last frame after it ends, until StopAttack is
                    // called.
                    director.Play(director.playableAsset, UnityEngine.Playables.DirectorWrapMode.Hold);
                }
            }

            public void StopAttack() {
                if(charaModel_ == null) {
                    return;
                }

                UnityEngine.Playables.PlayableDirector director = charaModel_.GetComponent<UnityEngine.Playables.PlayableDirector>();
                if(director != null) {
                    director.Stop();
                }
            }

            /// <summary>
            /// Returns 0 with no model or no PlayableDirector, so the callers' waits add nothing.
            /// </summary>
            private float GetAttackPlayableDuration() {
                if(charaModel_ == null) {
                    return 0f;
                }

                UnityEngine.Playables.PlayableDirector director = charaModel_.GetComponent<UnityEngine.Playables.PlayableDirector>();
                if(director == null) {
                    return 0f;
                }

                return (float)director.duration;
            }
        }

        public PickupData pickupData;

        public GameObject pickupWindow;
        public Image pickupTopickImage;
        public VerticalPageScrollRect pickupScrollRect;
        public RectTransform pickupScrollContent;
        public dmLobbyPickupChara pickupCharaPrefab;
        public TextMeshProUGUI noticeText;
        public dmLobbyButton dayOnceButton;
        public dmLobbyButton oneButton;
        public dmLobbyButton tenButton;
        public Button detailButton;

        /// <summary>
        /// Owns every coroutine started by this panel, and also answers run counts and summon
        /// checks.
        /// </summary>
        private dmLobby lobby_;
        private dmLobby lobby { get { return lobby_; }}

        private dmSummonData spec_;
        private dmSummonData spec { get { return spec_; }}

        /// <summary>
        /// Window prefab that the detail button passes to WebViewWindow.Open.
        /// </summary>
        private WebViewWindow prefab_;

        /// <summary>
        /// Characters cycled through the preview and the strip; null means there are no pickups.
        /// </summary>
        private List<dmElementData> pickupList_;
        private Coroutine pickupRoutine_;
        private Coroutine modelRoutine_;
        /// <summary>
        /// True only when an explicit pickup code resolved and the scrolling strip is in use. When
        /// a pickup is clicked, it chooses scrolling over direct switching.
        /// </summary>
        private bool usepickup_;
        /// <summary>
        /// Position of the featured character in pickupList_, shared by direct switching and the
        /// slide handler.
        /// </summary>
        private int pickupIndex_;

        /// <summary>
        /// Seconds between pickup changes, in both switching and scrolling modes.
        /// </summary>
        private const float PickupChangeTime = 10f;
        public void Setup(dmLobby lobby, dmSummonData spec, WebViewWindow prefab) {

            // サモン画面のピックアップ変更処理
            dmLobby oldLobby = lobby_;
            lobby_ = lobby;
            spec_ = spec;
            prefab_ = prefab;

            // With a null lobby or spec, Setup only stops the running rotations and returns,
            // leaving the panel as it is.
            if(lobby == null || spec == null) {
                // Routines were started on the previous lobby, so they are stopped there.
                if(oldLobby != null) {
                    if(pickupRoutine_ != null) {  oldLobby.StopCoroutine(pickupRoutine_); }
                    if(modelRoutine_ != null) { oldLobby.StopCoroutine(modelRoutine_); }
                }
                pickupRoutine_ = null;
                modelRoutine_ = null;
                return;
            }

            gameObject.SetActive(true);
            dayOnceButton.gameObject.SetActive(false);
            oneButton.gameObject.SetActive(false);
            tenButton.gameObject.SetActive(false);

            if(pickupRoutine_ != null) {
                lobby.StopCoroutine(pickupRoutine_);
                pickupRoutine_ = null;
            }
            if(modelRoutine_ != null) {
                lobby.StopCoroutine(modelRoutine_);
                modelRoutine_ = null;
            }
                
            usepickup_ = false;
                
            pickupList_ = null;

            // Explicit codes missing from the element data set are skipped; usepickup_ turns true
            // on the first code that resolves.
            if(spec.pickups != null && spec.pickups.Count > 0) {
                pickupList_ = new List<dmElementData>();
                foreach(int charaCode in spec.pickups) {
                    dmElementData item;
                    if((item = dmElementDataSet.Get().Find(charaCode)) != null) {
                        pickupList_.Add(item);
                        usepickup_ = true;
                    }
                }
            }
             
            // Fallback widens the rarity floor one step per pass and keeps only Character entries
            // from all summon groups. Pass 1 accepts rarity 5 or more, pass 2 rarity 4 or more,
            // and so on down to rarity 1 on pass 5. It then stops, even if the list is still
            // empty.
            if(pickupList_ == null || pickupList_.Count == 0) {
                int max = 1;
                while(pickupList_ == null || pickupList_.Count == 0) {
                    foreach(dmSummonData.GroupData groupItem in spec.summons) {
                        foreach(int charaCode in groupItem.charas) {
                            dmElementData item;
                            if((item = dmElementDataSet.Get().Find(charaCode)) != null) {
                                if(item.type != dmElementData.ElementType.Character) { continue; }
                                if(item.rarity < 6-max) { continue; }
                                if(pickupList_ == null) { pickupList_ = new List<dmElementData>(); }
                                pickupList_.Add(item);
                            }
                        }
                    }
                    max++;
                    if(max >= 6) { break; }
                }
            }

            // An empty list becomes null, the value the panel treats as having no pickups.
            if(pickupList_ != null && pickupList_.Count == 0) { pickupList_ = null; }

            // 要素画像表示フラグを見て、対象オブジェクトの表示非表示を切り替え演出を行う
            if(!spec.isDisplayCharacter) {
                pickupList_ = null;
                usepickup_ = false;
            }
            
            // The first pickup is shown immediately. Without pickups, the preview is cleared and
            // its model destroyed.
            if(pickupList_ != null) {
                pickupIndex_ = 0;
                ChangePickupChara(pickupIndex_);
            } else {
                pickupData.Reset();
            }

            // Layout priority is notice text, then the scrolling strip, then explain text, then no
            // window. Every text layout still rotates the preview directly through the pickups.
            if(spec.notice != null && spec.notice.Length > 0) {

                noticeText.text = spec.notice;
                noticeText.gameObject.SetActive(true);
                pickupTopickImage.gameObject.SetActive(false);
                pickupScrollRect.gameObject.SetActive(false);
                pickupWindow.gameObject.SetActive(true);
                if(pickupList_ != null && pickupList_.Count > 0) {
                    pickupRoutine_ = lobby.StartCoroutine(this.ChangePickupChara());
                }
                // Cleared after the notice layout so that clicking a pickup restarts direct
                // switching instead of scrolling the hidden strip.
                usepickup_ = false;

            } else if(usepickup_) {

                noticeText.gameObject.SetActive(false);
                pickupTopickImage.gameObject.SetActive(true);
                pickupScrollRect.gameObject.SetActive(true);
                pickupWindow.gameObject.SetActive(true);

                // The strip starts on page 0. Each finished slide reports its page to
                // OnPickupCharasSlideFinish, which updates the preview.
                pickupScrollRect.SetPage(0);
                pickupScrollContent.GetComponent<InfiniteScroll>().Setup();

                pickupRoutine_ = lobby.StartCoroutine(this.ScrollPickupChara());
                
            } else if(spec.explain != null && spec.explain.Length > 0) {

                noticeText.text = spec.explain;
                noticeText.gameObject.SetActive(true);
                pickupTopickImage.gameObject.SetActive(false);
                pickupScrollRect.gameObject.SetActive(false);
                pickupWindow.gameObject.SetActive(true);
                if(pickupList_ != null && pickupList_.Count > 0) {
                    pickupRoutine_ = lobby.StartCoroutine(this.ChangePickupChara());
                }
            } else {

                pickupWindow.gameObject.SetActive(false);
                if(pickupList_ != null && pickupList_.Count > 0) {
                    pickupRoutine_ = lobby.StartCoroutine(this.ChangePickupChara());
                }
            }
        
            // Buttons with a count above one go to tenButton, number-limited ones to
            // dayOnceButton, and the rest to oneButton. A slot that receives no button stays
            // inactive from the lines above.
            foreach(var button in ListupButtons()) {
                if(button.number > 1) {
                    tenButton.Setup(lobby, spec, button);
                } else if(button.isNumberLimit) {
                    dayOnceButton.Setup(lobby, spec, button);
                } else {
                    oneButton.Setup(lobby, spec, button);
                }
            }
        }

        public void SetModelVisible(bool value) {
            pickupData.SetModelVisible(value);
        }

        /// <summary>
        /// Stops the previous pickup's animation loop before loading the new one, and starts a new
        /// loop only if a model was loaded.
        /// </summary>
        private void ChangePickupChara(int i) {
            if(modelRoutine_ != null) {
                lobby.StopCoroutine(modelRoutine_);
                modelRoutine_ = null;
            }
                
            pickupData.Setup(pickupList_[i]);
            if(pickupData.isLoadCharaModel) {
                modelRoutine_ = lobby.StartCoroutine(ChangeModelAnimation());
            }
        }

        /// <summary>
        /// The coroutines belong to the lobby and would keep running while this panel is disabled,
        /// so they are stopped here and the loaded model is destroyed.
        /// </summary>
        private void OnDisable() {
            if(lobby) {
                if(pickupRoutine_ != null) { lobby.StopCoroutine(pickupRoutine_); }
                if(modelRoutine_ != null) { lobby.StopCoroutine(modelRoutine_); }
            }
            pickupRoutine_ = null;
            modelRoutine_ = null;

            // モデルを解除
            pickupData.Reset();
        }

        /// <summary>
        /// Returns at most three buttons in display order: day-once, a single summon, then an 11
        /// summon. list holds only buttons that pass CanSummon. dayOnceButton, itemButton and
        /// itemButton11 are recorded whether or not they pass, as fallbacks.
        /// </summary>
        private List<dmSummonData.ButtonData> ListupButtons() {
            List<dmSummonData.ButtonData> list = new List<dmSummonData.ButtonData>();

            // Once this genre has run at least once, number-limited buttons are skipped in this
            // loop. The later fallback can still pick one.
            bool isCheckOnceVisiable = lobby.GetNumberOfRun(spec.genrecode) > 0;
            dmSummonData.ButtonData dayOnceButton = null;
            dmSummonData.ButtonData itemButton = null;
            dmSummonData.ButtonData itemButton11 = null;

            foreach(var button in spec.buttons) {
                // 最初になるまで非表示
                if(isCheckOnceVisiable && button.isNumberLimit) { continue; }
                
                // エラーチェック
                SummonFailure failure;
                if(lobby.CanSummon(spec, button, out failure)) {
                    list.Add(button);
                }

                if(button.number == 1 && button.isNumberLimit) {
                    dayOnceButton = button;
                }
                // itemButton and itemButton11 keep the last single and 11 buttons that cost item
                // number 10 and are neither number-limited nor pay-only.
                if(button.number == 1 && button.item != null && button.item.no == 10 && !button.isNumberLimit && !button.isPayOnly) {
                    itemButton = button;
                }
                if(button.number == 11 && button.item != null && button.item.no == 10 && !button.isNumberLimit && !button.isPayOnly) {
                    itemButton11 = button;
                }
            }

            // 優待専用のフレンドポイントの11連
            if(itemButton11 == null) {
                // Only consulted when no non-pay-only 11 button for item 10 was found; the last
                // pay-only match wins.
                foreach(var button in spec.buttons) {
                    if(button.number == 11 && button.item != null && button.item.no == 10 && button.isPayOnly && !button.isNumberLimit) {
                        itemButton11 = button;
                    }
                }
            }

            if(dayOnceButton == null) {
                // Sorts every number-limited button with ButtonData.Sorter and takes the first,
                // whatever CanSummon says.
                List<dmSummonData.ButtonData> buttons = new List<dmSummonData.ButtonData>(spec.buttons.Where(x => x.isNumberLimit));
                buttons.Sort(dmSummonData.ButtonData.Sorter);

                if(buttons.Count > 0) {
                    dayOnceButton = buttons[0];
                }
            }

            list.Sort(dmSummonData.ButtonData.Sorter);

            dmSummonData.ButtonData itemSummonButton = null;
            // A special item summon takes priority over a summon card. Either one replaces the
            // normal single and 11 selection below, taking the first match in sorted order.
            foreach(var button in list) {
                if(button.isSpecialItemSummon) {
                    itemSummonButton = button;
                    break;
                }
            }

            dmSummonData.ButtonData summonCardButton = null;
            foreach(var button in list) {
                if(button.isSummonCard) {
                    summonCardButton = button;
                    break;
                }
            }

            List<dmSummonData.ButtonData> ret = new List<dmSummonData.ButtonData>();
            if(itemSummonButton != null) {
                if(dayOnceButton != null) {
                    ret.Add(dayOnceButton);
                }
                ret.Add(itemSummonButton);
                if(itemButton11 != null) {
                    ret.Add(itemButton11);
                }
                return ret;
            }

            if(summonCardButton != null) {
                if(dayOnceButton != null) {
                    ret.Add(dayOnceButton);
                }
                ret.Add(summonCardButton);
                if(itemButton11 != null) {
                    ret.Add(itemButton11);
                }
                return ret;
            }

            if(dayOnceButton != null) {
                ret.Add(dayOnceButton);
            }

            // Takes the first single button other than the day-once one, compared by no. For
            // example, with day-once no 3 and another single no 5, the result is 3 then 5. Taking
            // it clears itemButton so the fallback is not added as well.
            foreach(var button in list) {
                if(button.number == 1) {
                    if(dayOnceButton == null || dayOnceButton.no != button.no) {
                        itemButton = null;
                        ret.Add(button);
                        break;
                    }
                }
            }
            if(itemButton != null) {
                ret.Add(itemButton);
            }

            // The first 11 summon that passed CanSummon wins; otherwise the recorded item-10 11
            // button is appended.
            foreach(var button in list) {
                if(button.number == 11) {
                    itemButton11 = null;
                    ret.Add(button);
                    break;
                }
            }
            if(itemButton11 != null) {
                ret.Add(itemButton11);
            }

            return ret;
        }

		private void Awake () {
            pickupCharaPrefab.gameObject.SetActive(false);
            // Each scroll page is 45 units tall, and each finished slide drives the preview.
            pickupScrollRect.pageHeight = 45f;
            pickupScrollRect.OnSlideFinish.AddListener( OnPickupCharasSlideFinish );
        }

		// Use this for initialization
		void Start () {
            detailButton.onClick.RemoveAllListeners();
            detailButton.onClick.AddListener(OnClickDetailButton);
        }

        /// <summary>
        /// Every 3 seconds, plays the model's attack timeline, waits its full duration, then stops
        /// it. With no model loaded, it simply waits again.
        /// </summary>
        private IEnumerator ChangeModelAnimation() {
            while(true) {
                yield return new WaitForSeconds(3f);
                if(!pickupData.isLoadCharaModel) { continue; }

                Debug.LogFormat("ChangeModelAnimation Start => now:{0}, wait:{1}", Time.time, pickupData.attackPlayableDuration);
                pickupData.PlayAttack();
                yield return new WaitForSeconds(pickupData.attackPlayableDuration);
                pickupData.StopAttack();
                Debug.LogFormat("ChangeModelAnimation Stop => now:{0}, wait:{1}", Time.time, pickupData.attackPlayableDuration);
            }
		}

        /// <summary>
        /// Wraps the index at the top of each pass. Each pickup stays for PickupChangeTime plus its
        /// attack duration, measured after the new model loads; a 2.5 second timeline gives 12.5
        /// seconds.
        /// </summary>
        private IEnumerator ChangePickupChara() {
            while(true) {
                if(pickupIndex_ >= pickupList_.Count) { pickupIndex_ = 0; }
                ChangePickupChara(pickupIndex_);

                yield return new WaitForSeconds(PickupChangeTime + (pickupData == null ? 0f : pickupData.attackPlayableDuration));

                pickupIndex_ += 1;
            }
        }

        /// <summary>
        /// Advances the strip one page per interval; the preview follows through the slide-finish
        /// handler.
        /// </summary>
        private IEnumerator ScrollPickupChara() {
            while(true) {
                yield return new WaitForSeconds(PickupChangeTime);
                pickupScrollRect.OnClickArrowUp();
            }
        }

        /// <summary>
        /// Maps any scroll index onto the pickup list by wrapping. With 3 pickups, -1 becomes 2 and
        /// 4 becomes 1. With no pickups, the entry is hidden.
        /// </summary>
        public void OnUpdatePickupItem(int index, GameObject obj) {
 			dmLobbyPickupChara item = obj.GetComponent<dmLobbyPickupChara>();
            if(pickupList_ == null || pickupList_.Count == 0) {
                item.Setup(null);
                return;
            }
            while(index < 0) { index += pickupList_.Count; }
            index = index % pickupList_.Count;
            item.Setup(pickupList_[index]);
        }

        /// <summary>
        /// Restarts the timer from the click. In scrolling mode it advances one page at once.
        /// Otherwise it reshows the current pickup and waits a full interval again.
        /// </summary>
        public void OnClickPickupChara() {
            if(pickupList_ == null) { return; }
            if(pickupRoutine_ != null) { lobby.StopCoroutine(pickupRoutine_); }
            if(usepickup_) {
                pickupScrollRect.OnClickArrowUp();
                pickupRoutine_ = lobby.StartCoroutine(ScrollPickupChara());
            } else {
                pickupRoutine_ = lobby.StartCoroutine(ChangePickupChara());
            }
        }

        public void OnClickDetailButton() {
            // The link is the configured site URL with the summon's url appended.
            WebViewWindow.Open(prefab_, Config.Get().networkConfig.siteURL + spec.url);
        }

        private void OnPickupCharasSlideFinish(int index) {
            // Without pickups, a finished slide clears the preview instead of selecting a
            // character.
            if(pickupList_ == null) { pickupData.Reset(); return; }
            // Negative page indices wrap like the scroll entries, so -1 maps to the last entry.
            while(index < 0) { index += pickupList_.Count; }
            pickupIndex_ = index % pickupList_.Count;
            ChangePickupChara(pickupIndex_);
        }
    }
}
