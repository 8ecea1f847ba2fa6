/*
 * Shows one master skill as a clickable party card. SetSpec stores the skill and clears both
 * flags. Update then notices the cleared flag once a skill is present and starts a coroutine. The
 * coroutine fills the deck image, division icon, level and the cost for a cast count of zero, then
 * raises isLoaded. SetOnCall stores a card type, index and callback, which OnPointerClick hands
 * back on each click. Pointer enter and exit do nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Party
{
    public class dmPartyMasterCard : MonoBehaviour, dmPartyCardInterface,
        IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// マスタースキルのスペック
        /// </summary>
        [System.NonSerialized]
        public dmMasterSkillData masterSkill;

        /// <summary>
        /// キャラ画像
        /// </summary>
        public Image CharaImage;

        /// <summary>
        /// キャラフレーム
        /// </summary>
        public Image CharaFrame;

        /// <summary>
        /// 属性画像
        /// </summary>
        public Image DivisionImage;

        /// <summary>
        /// レベルテキスト
        /// </summary>
        public TextMeshProUGUI LevelText;

        /// <summary>
        /// コストテキスト
        /// </summary>
        public TextMeshProUGUI CostText;

        /// <summary>
        /// 情報があるか
        /// </summary>
        private bool initialied_;

        /// <summary>
        /// ロードできたか
        /// </summary>
        private bool loaded_;

        /// <summary>
        /// カードのタイプ
        /// </summary>
        private CardType card_type_;

        /// <summary>
        /// カードのインデックス
        /// </summary>
        private int card_index_;

        /// <summary>
        /// コール先
        /// </summary>
        private Action<CardType, int> call_;

        /// <summary>
        /// ロードできたかどうか
        /// </summary>
        public bool isLoaded
        {
            // Stays false from SetSpec until the load coroutine reaches its last step, so callers
            // can poll it to learn when the image and texts have been written.
            get { return loaded_; }
        }

        /// <summary>
        /// 情報の設定
        /// </summary>
        /// <param name="skill">マスタースキル基本データ</param>
        public void SetSpec(dmMasterSkillData skill)
        {
            // Clearing both flags means a second SetSpec on a card already shown makes Update run
            // the whole load again for the new skill.
            masterSkill = skill;
            initialied_ = false;
            loaded_ = false;
        }

        /// <summary>
        /// 初期化時
        /// </summary>
        void Start()
        {
        }
        
        /// <summary>
        /// 更新時
        /// </summary>
        void Update()
        {
            // Polling each frame lets SetSpec come before or after the component wakes up. Nothing
            // is loaded while masterSkill is null.
            if (!initialied_)
            {
                if (masterSkill != null)
                {
                    Initialied();
                }
            }
        }

        /// <summary>
        /// 情報がはいっていたら初期化
        /// </summary>
        private void Initialied()
        {
            // The flag is raised before the coroutine starts, so Update in the following frames
            // does not start a second load while the first still waits on the bundle image.
            initialied_ = true;
            StartCoroutine(ExecLoad());
        }

        /// <summary>
        /// 読み込み
        /// </summary>
        private IEnumerator ExecLoad()
        {
            // アバターの読込み
            yield return dmBundleManager.Get().LoadImage(
                "masterdeck/", masterSkill.deck_bundle_name, masterSkill.deck_asset_name, CharaImage, null);

            // フレームの読込み
            Sprite frame = LoadFrameImage();
            // With a null result CharaFrame keeps the sprite it already has. LoadFrameImage
            // returns null here, so the frame is not replaced.
            if (frame != null)
            {
                CharaFrame.sprite = frame;
            }

            // ディビジョン
            // 能力がまだない時は属性なし
            dmElementData.DivisionType div = (masterSkill.abilities.Count <= 0)
                ? dmElementData.DivisionType.Void : masterSkill.abilities[0].division;
            // With an empty abilities list the icon is the one for Void. Otherwise only the first
            // ability's division counts; for abilities [A, B], A's division is shown.
            DivisionImage.sprite = dmDivisionData.GetIconSprite(div);

            // レベルを指定
            LevelText.text = masterSkill.level.ToString();

            // コストを指定 現在の詠唱回数を渡して上げる
            CostText.text = masterSkill.cost(0).ToString();

            // Set only after the image load has yielded and the icon, level and cost texts have
            // been written.
            loaded_ = true;
        }

        /// <summary>
        /// カスタムフレーム画像表示
        /// </summary>
        /// <returns>スプライト</returns>
        private Sprite LoadFrameImage()
        {
            // Returning null leaves CharaFrame unchanged in ExecLoad.
            return null;
        }

        //--------------------------------------------------------------------
        /// <summary>
        /// クリックしたとき
        /// </summary>
        /// <param name="eventData">イベントデータ</param>
        public void OnPointerClick(PointerEventData eventData)
        {
            // 呼ばれたときにクリックを実行
            if (call_ != null)
            {
                // Passing back the stored type and index lets one handler serve many cards. If
                // SetOnCall was never called, clicks do nothing.
                call_.Invoke(card_type_, card_index_);
            }
        }

        /// <summary>
        /// インターフェイスを利用して、クリック時に呼び出される処理をセット
        /// </summary>
        /// <param name="cardType">カードタイプ</param>
        /// <param name="cardIndex">カードインデックス</param>
        /// <param name="call">コール</param>
        public void SetOnCall(CardType cardType, int cardIndex, Action<CardType, int> call)
        {
            // A later call replaces all three values; passing a null call turns clicks off.
            card_type_ = cardType;
            card_index_ = cardIndex;
            call_ = call;
        }
        //--------------------------------------------------------------------
#pragma warning disable 0067
        
        /// <summary>
        /// マウスが上にきたとき
        /// </summary>
        /// <param name="eventData">イベントデータ</param>
        public void OnPointerEnter(PointerEventData eventData)
        {
        }
        /// <summary>
        /// マウスが離れたとき
        /// </summary>
        /// <param name="eventData">イベントデータ</param>
        public void OnPointerExit(PointerEventData eventData)
        {
        }

#pragma warning restore 0067
        //--------------------------------------------------------------------
    };
} // Party
