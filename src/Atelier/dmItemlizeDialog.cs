/*
 * Dialog where the player picks how many times to run one exchange. The owner calls Setup with the
 * type, the list button, the data and the apply and cancel callbacks. Start wires the listeners
 * and disables all controls. Update then calls Initialize on the first frame where data is set: it
 * reads the held material count, computes the maximum number of exchanges, configures the slider
 * and re-enables the controls. Slider changes, including those from the plus and minus buttons, go
 * through OnSliderChange, which updates counts and button states. Apply passes the floored slider
 * value to its callback, and both Apply and Cancel close the dialog.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Atelier
{
    public class dmItemlizeDialog : MonoBehaviour
    {
        [SerializeField]
        TextMeshProUGUI TitleText;

        [SerializeField]
        TextMeshProUGUI ProductNameText;
        [SerializeField]
        TextMeshProUGUI ProductNumberText;
        [SerializeField]
        Image ProductImage;
        [SerializeField]
        Image ProductFrameImage;
        [SerializeField]
        Image ProductBgImage;
        [SerializeField]
        TextMeshProUGUI ProductRemainText;
        [SerializeField]
        TextMeshProUGUI ProductRemainNumberText;
        [SerializeField]
        Image MaterialImage;
        [SerializeField]
        Image MaterialFrameImage;
        [SerializeField]
        Image MaterialBgImage;
        [SerializeField]
        TextMeshProUGUI MaterialExchangeRatioText;

        [SerializeField]
        Button DecreaseButton;
        [SerializeField]
        Button IncreaseButton;
        [SerializeField]
        Slider MaterialSlider;
        [SerializeField]
        TextMeshProUGUI MaterialUseNumberText;
        [SerializeField]
        TextMeshProUGUI MaterialNumberText;

        [SerializeField]
        Button ApplyButton;
        [SerializeField]
        Button CancelButton;

        [SerializeField]
        dmItemFrameResource FrameResource;

        [SerializeField]
        ButtonSpriteTable IncreaseButtonSprite;
        [SerializeField]
        ButtonSpriteTable DecreaseButtonSprite;
        [SerializeField]
        ButtonSpriteTable ApplyButtonSprite;

        /// <summary>
        /// Selects only the title wording in Initialize.
        /// </summary>
        ItemlizeType itemlizeType_;
        /// <summary>
        /// The list entry that opened the dialog, handed back unchanged to the apply callback.
        /// </summary>
        dmItemlizeButton button_;
        dmItemlizeData itemlize_;
        dmItemlizeData data
        {
            get { return itemlize_; }
        }

        Image IncreaseButtonImage;
        Image DecreaseButtonImage;
        Image ApplyButtonImage;

        /// <summary>
        /// Units of the material the player holds, 0 when the item is not in the inventory.
        /// </summary>
        int materialHaveNumber_;
        int productRemainNumber_;
        /// <summary>
        /// Upper bound of the slider, limited by both held material and the remaining exchange
        /// limit.
        /// </summary>
        int maxExchangeNumber_;

        System.Action<dmItemlizeButton, dmItemlizeData, int> ondecide_;
        System.Action oncancel_;

        public enum ItemlizeType
        {
            Normal, //!<通常
            Event   //!< イベント交換
        }
        /// <summary>
        /// Pairs an enabled and a disabled sprite that are swapped onto a button image as its
        /// usability changes.
        /// </summary>
        [System.Serializable]
        private struct ButtonSpriteTable
        {
            [SerializeField]
            public Sprite OkSprite;
            public Sprite NgSprite;
        }
        public void Setup(ItemlizeType type, dmItemlizeButton button, dmItemlizeData data, System.Action<dmItemlizeButton, dmItemlizeData, int> apply, System.Action cancel)
        {
            itemlizeType_ = type;
            button_ = button;
            itemlize_ = data;
            ondecide_ = apply;
            oncancel_ = cancel;

            materialHaveNumber_ = 0;
            // Clearing initialized_ makes Update run Initialize again on the next frame with this
            // data.
            initialized_ = false;
        }

        // Use this for initialization
        void Start()
        {
            ApplyButton.onClick.AddListener(OnApply);
            CancelButton.onClick.AddListener(OnCancel);
            IncreaseButton.onClick.AddListener(OnIncrease);
            DecreaseButton.onClick.AddListener(OnDecrease);

            IncreaseButtonImage = IncreaseButton.GetComponent<Image>();
            DecreaseButtonImage = DecreaseButton.GetComponent<Image>();
            ApplyButtonImage = ApplyButton.GetComponent<Image>();

            MaterialSlider.onValueChanged.AddListener(OnSliderChange);

            // Controls stay disabled until Initialize has set the slider range, so no input
            // arrives before then.
            SetInteractable(false);
        }

        bool initialized_;
        // Update is called once per frame
        void Update()
        {
            // Polling lets Setup arrive before or after Start; nothing is shown until data exists.
            if (!initialized_)
            {
                if (data != null)
                {
                    Initialize();
                }
            }
        }

        void Initialize()
        {
            // Normal and any unlisted type share the mana stone wording; Event uses the item
            // wording.
            switch(itemlizeType_)
            {
                case ItemlizeType.Normal:
                default:
                    if( TitleText != null)
                    {
                        TitleText.text = "消費するマナストーンの数を選んでください。";
                    }
                    break;
                case ItemlizeType.Event:
                    if (TitleText != null)
                    {
                        TitleText.text = "消費するアイテムの数を選んでください。";
                    }
                    break;
            }

            // データ設定
            dmItemSet values = null;    //アイテム
            // Without an inventory entry materialHaveNumber_ keeps the 0 set in Setup.
            if (dmPlayer.Instance.items.TryGetValue(data.material, out values))
            {
                materialHaveNumber_ = values.number;
            }
            // 画像読み込み
            StartCoroutine(LoadData());

            ProductNameText.text = data.product.name + (data.product.number <= 1 ? string.Empty : "x" + data.product.number);
            ProductNumberText.text = "0";
            SetRemainExchangeText();

            MaterialNumberText.text = "所持数：" + materialHaveNumber_ + "個";
            MaterialUseNumberText.text = "0個";
            MaterialExchangeRatioText.text = data.materialNumber.ToString();

            // Integer division counts whole exchanges: holding 25 with a cost of 10 gives 2, and
            // limit 5 with counter 4 then lowers it to 1.
            maxExchangeNumber_ = materialHaveNumber_ / data.materialNumber;
            if (data.condition != null)
            {
                // A limit of 0 means no cap, and the cap only ever lowers the maximum.
                if (data.condition.limit > 0 && maxExchangeNumber_ > data.condition.limit - data.counter)
                {
                    maxExchangeNumber_ = data.condition.limit - data.counter;
                }
            }
            // スライダー設定
            MaterialSlider.minValue = 0;
            MaterialSlider.maxValue = maxExchangeNumber_;
            MaterialSlider.value = 0;

            // Re-enabling also runs OnSliderChange, which sets the button states for the value of
            // 0.
            SetInteractable(true);

            initialized_ = true;
        }

        /// <summary>
        /// The product texture is loaded first, and the material icon load starts only after that
        /// load completes.
        /// </summary>
        IEnumerator LoadData()
        {
            yield return data.product.resource.Load<Texture2D>((t, r, m) =>
            {
                if (t != null)
                {
                    var sp = Sprite.Create(t, new Rect(0f, 0f, t.width, t.height), Vector2.zero);
                    ProductImage.sprite = sp;
                    ProductFrameImage.sprite = FrameResource.GetItemFrameSprite(data.product.rarity);
                    ProductBgImage.sprite = FrameResource.GetItemBgSprite(data.product.rarity);
                }
            }
            );

            var spec = dmItemDataSet.Get().Find(data.material);
            if (spec != null)
            {
                yield return dmBundleManager.Get().LoadAsset<Texture2D>("itemicon/", spec.bundle, spec.icon, (t, r, m) =>
                {
                    if (t != null)
                    {
                        var sp = Sprite.Create(t, new Rect(0f, 0f, t.width, t.height), Vector2.zero);
                        MaterialImage.sprite = sp;
                        MaterialFrameImage.sprite = FrameResource.GetItemFrameSprite(spec.rarity);
                        MaterialBgImage.sprite = FrameResource.GetItemBgSprite(spec.rarity);
                    }
                }
                );
            }
        }

        void SetRemainExchangeText()
        {
            if (data.condition == null || data.condition.limit == 0)
            {
                ProductRemainText.text = "無制限";
                ProductRemainNumberText.text = string.Empty;
            }
            else
            {
                // Clamped so a counter above the limit shows 0 instead of a negative number.
                productRemainNumber_ = data.condition.limit - data.counter;
                if (productRemainNumber_ < 0)
                {
                    productRemainNumber_ = 0;
                }
                ProductRemainText.text = "残";
                ProductRemainNumberText.text = productRemainNumber_.ToString();
            }
        }
        void OnIncrease()
        {
            // Steps by one whole exchange within maxValue; assigning the slider value raises
            // OnSliderChange.
            int v = Mathf.FloorToInt(MaterialSlider.value);
            if (v + 1 <= MaterialSlider.maxValue)
            {
                MaterialSlider.value = v + 1;
            }
        }
        void OnDecrease()
        {
            int v = Mathf.FloorToInt(MaterialSlider.value);
            if (v > 0)
            {
                MaterialSlider.value = v - 1;
            }
        }
        void OnSliderChange(float value)
        {
            var v = Mathf.FloorToInt(value);
            // For 3 exchanges at a cost of 10 that each give 2 products, this shows 30 used and 6
            // produced.
            var number = v * itemlize_.materialNumber;
            var getnumber = v * itemlize_.product.number;
            MaterialUseNumberText.text = number + "個";
            ProductNumberText.text = "アイテム錬成数：" + getnumber;

            // Increase is usable only while one more exchange fits under the maximum, so a maximum
            // of 0 disables it.
            if (v + 1 <= maxExchangeNumber_)
            {
                IncreaseButtonImage.sprite = IncreaseButtonSprite.OkSprite;
                IncreaseButton.interactable = true;
            }
            else
            {
                IncreaseButtonImage.sprite = IncreaseButtonSprite.NgSprite;
                IncreaseButton.interactable = false;
            }
            // Apply and Decrease need at least one exchange, so a count of zero can never be
            // applied.
            if (v > 0)
            {
                DecreaseButtonImage.sprite = DecreaseButtonSprite.OkSprite;
                DecreaseButton.interactable = true;
                ApplyButtonImage.sprite = ApplyButtonSprite.OkSprite;
                ApplyButton.interactable = true;
            }
            else
            {
                DecreaseButtonImage.sprite = DecreaseButtonSprite.NgSprite;
                DecreaseButton.interactable = false;
                ApplyButtonImage.sprite = ApplyButtonSprite.NgSprite;
                ApplyButton.interactable = false;
            }
        }
        void OnApply()
        {
            if (ondecide_ != null)
            {
                // Sends the originating list button, the data and the whole number of exchanges;
                // the callback runs before the dialog starts closing.
                ondecide_(button_, data, Mathf.FloorToInt(MaterialSlider.value));
            }
            Close();
        }
        void OnCancel()
        {
            if (oncancel_ != null)
            {
                oncancel_();
            }
            Close();
        }
        void Close()
        {
            // アニメーション
            var animator = GetComponent<Animator>();
            if (animator != null)
            {
                animator.SetTrigger("window_close");
                // Disables the controls during the 0.3 second close animation so Apply or Cancel
                // cannot fire again.
                SetInteractable(false);
                Destroy(gameObject, 0.3f);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        void SetInteractable(bool value)
        {
            IncreaseButton.interactable = value;
            DecreaseButton.interactable = value;
            MaterialSlider.interactable = value;
            ApplyButton.interactable = value;
            CancelButton.interactable = value;

            if (value)
            {
                // Refreshes labels and button sprites for the current value, since changing
                // interactability raises no value event.
                OnSliderChange(MaterialSlider.value);
            }
        }
    }
}
