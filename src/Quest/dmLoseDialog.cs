/*
 * Shows the defeat choice: the stone count, the rewards collected so far, and Continue and Retire
 * buttons, with Continue enabled only when the stone count covers the continue cost. Setup stores
 * the data and the next Update builds the view once; callers poll done and then read method.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;


namespace Quest
{
    public class dmLoseDialog : MonoBehaviour
    {
        public enum Method
        {
            Continue = 0,   // コンティニュー
            Retired,        // あきらめる
        }

        public TextMeshProUGUI stoneText;

        public RectTransform ItemContent;
        public dmItemMaterialSmall ItemPrefab;
        public dmItemFrameResource frameResource;

        public UnityEngine.UI.Button ContinueButton;
        public Sprite OkSprite;
        public Sprite NgSprite;

        private bool done_;
        private Method method_;
        private int stone_;
        private IEnumerable<dmRewardData> drops_;
        private bool initialized_;


        public bool done
        {
            get { return done_; }
        }

        public Method method
        {
            get { return method_; }
        }

        /// <summary>
        /// drops must be non-null for Initialize to run; an empty sequence still initializes and
        /// simply adds no items.
        /// </summary>
        public void Setup(int stone, IEnumerable<dmRewardData> drops)
        {
            stone_ = stone;
            drops_ = drops;
            initialized_ = false;
        }

        public void OnClickContinue()
        {
            method_ = Method.Continue;
            done_ = true;
        }

        public void OnClickRetired()
        {
            method_ = Method.Retired;
            done_ = true;
        }

        /// <summary>
        /// Destroys the dialog without setting done or method.
        /// </summary>
        public void OnClickClose()
        {
            Destroy(this.gameObject);
        }

        void Start()
        {
        }

        void Update()
        {
            if (!initialized_ && drops_ != null)
            {
                Initialize();
            }
        }

        void Initialize()
        {
            stoneText.text = stone_.ToString() + "個";

            foreach (var drop in drops_)
            {
                var item = Instantiate(ItemPrefab, ItemContent);

                item.Setup(drop, frameResource, false, false, true);
            }

            // 消費アイテムをつかって、続ける
            var stone = dmItemDataSet.Get().Find(dmItemDataSet.JEWEL);
            // The continue cost defaults to 10 and is replaced by the unit of the jewel item's
            // QuestContinue capability; if several capabilities match, the last one wins.
            var contNum = 10;
            foreach (var c in stone.capabilities)
            {
                if (c.type == dmCapabilityData.Type.QuestContinue)
                {
                    contNum = c.unit;
                }
            }

            // With a cost of 10, holding 10 stones enables the button with OkSprite, while holding
            // 9 disables it and shows NgSprite.
            if (stone_ >= contNum)
            {
                ContinueButton.interactable = true;
                ContinueButton.GetComponent<Image>().sprite = OkSprite;
            }
            else
            {
                // ボタンの無効化とNGフレーム画像の適応
                ContinueButton.interactable = false;
                ContinueButton.GetComponent<Image>().sprite = NgSprite;
            }

            // おわり
            initialized_ = true;
        }
    }
}
