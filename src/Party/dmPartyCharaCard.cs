/*
 * Shows one party character as a tappable card. SetSpec stores the character and clears the flags.
 * The next Update then starts a coroutine that loads the portrait asynchronously and afterwards
 * fills the frame, rarity stars, division icon and stats. SetOnCall supplies the card type, index
 * and callback that a click reports back. Holding the pointer down for one second opens a detail
 * window for the character instead.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using System;
using CharaDialog;

namespace Party
{
    public class dmPartyCharaCard : MonoBehaviour, dmPartyCardInterface, IPointerClickHandler, IPointerUpHandler, IPointerDownHandler, IPointerExitHandler
    {
        public Image CharaImage;
        public Image CharaFrame;

        public Image DivisionImage;

        public Image SpecialImage;

        public List<Image> RarityStars;

        public TextMeshProUGUI HpText;
        public TextMeshProUGUI AtkText;
        public TextMeshProUGUI LevelText;
        public TextMeshProUGUI CostText;

        public dmCharaWindow CharaWindowPrefab;

        /// <summary>
        /// While this is null, Update never starts a load; it is assigned only through SetSpec.
        /// </summary>
        private dmCharacter chara_ = null;
        /// <summary>
        /// Cleared by SetSpec and set by Initialied before the coroutine starts, so each SetSpec
        /// leads to a single load rather than one per frame.
        /// </summary>
        private bool initialied_ = false;
        private bool loaded_ = false;
        /// <summary>
        /// Set on pointer down and cleared by click, up, exit or the long-touch routine; the window
        /// opens only if it is still set when the one-second wait ends.
        /// </summary>
        private bool longtouch_ = false;
        // Counts the loads started, so a load begun for an earlier SetSpec can tell it is stale.
        private int load_count_ = 0;

        private CardType card_type_;
        private int card_index_;

        /// <summary>
        /// Given by SetOnCall; while it is null, clicks do nothing.
        /// </summary>
        private Action<CardType, int> call_;

        public void SetSpec(dmCharacter chara)
        {
            chara_ = chara;
            initialied_ = false;
            loaded_ = false;
        }

        public void SetOnCall(CardType cardType, int cardIndex, Action<CardType, int> call)
        {
            card_type_ = cardType;
            card_index_ = cardIndex;
            call_ = call;
        }

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            // キャラクター情報が設定されている場合はデータロード処理を行う
            if (false == initialied_ && chara_ != null)
            {
                Initialied();
            }
        }

        // キャラクター情報の設定時の情報初期化処理
        private void Initialied()
        {
            initialied_ = true;
            // The pre-increment gives each load its own number: the first load gets 1, and a later
            // SetSpec leads to a load numbered 2, so load 1 then sees a mismatch and stops.
            StartCoroutine(ExecLoad(++load_count_));
        }

        // キャラクター情報の反映処理
        private System.Collections.IEnumerator ExecLoad(int load)
        {
            if (SpecialImage != null) {
                // The special-bonus badge is optional; its visibility follows the player's bonus
                // check for this character's base element number.
                SpecialImage.gameObject.SetActive(dmPlayer.Instance.isSpecialBonusChara(chara_.baseElementNo));
            }

            // キャラクター画像ロード
            // A load overtaken by a newer one neither sets the portrait nor goes on to the fields.
            yield return dmBundleManager.Get().LoadSprite(
                "chara/", chara_.deck_bundle_path, chara_.deck_asset_path, (Sprite sprite, bool r, string m) => {
                    if (load == load_count_ && sprite != null)
                    {
                        CharaImage.sprite = sprite;
                    }
                });
            // The sprite callback may run after a newer load has begun, so the number is checked
            // again after the yield before any field is written.
            if (load != load_count_)
            {
                yield break;
            }

            // レアリティでフレーム画像を変更
            Sprite frame = LoadFrameImage();
            // When no frame sprite is returned, the frame keeps whatever sprite it already has.
            if (frame != null)
            {
                CharaFrame.sprite = frame;
            }

            // レアリティ星の数を設定
            for (int i = 0; i < RarityStars.Count; i++)
            {
                // Shows the first rarity-many stars: with rarity 3 and five star images, indices 0
                // to 2 are shown and 3 and 4 are hidden.
                RarityStars[i].gameObject.SetActive(i < chara_.elem.rarity);
            }

            // 部隊のアイコン設定
            DivisionImage.sprite = dmDivisionData.GetIconSprite(chara_.elem.division);

            // HP,攻撃,レベル,召喚コスト設定
            HpText.text = chara_.maxHp.ToString();
            AtkText.text = chara_.atk.ToString();
            LevelText.text = chara_.level.ToString();
            CostText.text = chara_.elem.summonCost.ToString();

            loaded_ = true;
        }

        private Sprite LoadFrameImage()
        {
            // 特に処理が必要ない場合
            return null;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            longtouch_ = false;

            if (call_ != null)
            {
                call_(card_type_, card_index_);
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            longtouch_ = false;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            longtouch_ = true;
            // Every pointer down starts its own routine, each of which reads the shared flag after
            // its wait.
            StartCoroutine(LongTouchRoutine());
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            longtouch_ = false;
        }

        // 長押し処理
        private System.Collections.IEnumerator LongTouchRoutine()
        {
            yield return new WaitForSeconds(1f);

            // The window opens only if the press is still held and dmCharaWindow.isEnableWindow is
            // false.
            if (longtouch_ && !dmCharaWindow.isEnableWindow)
            {
                // 長押しで詳細を表示
                GameObject canvas = GameObject.Find("Canvas");
                // The window is parented to the RectTransform of the scene object named "Canvas".
                dmCharaWindow window = Instantiate<dmCharaWindow>(
                    CharaWindowPrefab, canvas.GetComponent<RectTransform>());
                window.Setup(chara_, null);
            }

            // Cleared so the same press cannot open the window again.
            longtouch_ = false;
        }
    }
}
