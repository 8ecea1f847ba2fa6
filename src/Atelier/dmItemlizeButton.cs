/*
 * One list entry for an exchange that turns a material item into a product. Setup stores the data
 * and click callback, fills texts and the disabled state through SetupSub, and starts two
 * coroutines: one loads the product and material icons, the other reruns SetupSub every 30 seconds
 * so the remaining time and deadline refusal stay current. UpdateCounter adds to the exchange
 * counter after a trade and refreshes the same way. Clicks pass this button and its data to the
 * callback, and the button only accepts clicks while no refusal applies.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Atelier
{
    public class dmItemlizeButton : MonoBehaviour
    {
        [SerializeField]
        TextMeshProUGUI ProductNameText;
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
        TextMeshProUGUI MaterialNumberText;
        [SerializeField]
        GameObject RemainTime;
        [SerializeField]
        TextMeshProUGUI RemainTimeText;
        [SerializeField]
        TextMeshProUGUI RefuseText;
        [SerializeField]
        Image RefuseImage;

        dmItemlizeData data_;
        System.Action<dmItemlizeButton, dmItemlizeData> onclick_;

        public void Setup(dmItemlizeData data, System.Action<dmItemlizeButton, dmItemlizeData> onClick, dmItemFrameResource frameResource)
        {
            data_ = data;
            onclick_ = onClick;

            SetupSub();

            var button = GetComponent<Button>();
            button.onClick.AddListener(OnClick);

            StartCoroutine(LoadImage(frameResource));
            StartCoroutine(UpdateText());
        }

        void SetupSub()
        {
            // Holds the reason the exchange is blocked; null means the button stays usable.
            string refuse = null;

            // The count suffix only appears for more than one, so number 3 gives the name followed
            // by "x3" and number 1 gives the bare name.
            ProductNameText.text = data_.product.name + (data_.product.number <= 1 ? string.Empty : "x" + data_.product.number);
            ProductRemainText.text = GetRemainText(data_);
            ProductRemainNumberText.text = GetRemainNumberText(data_);

            MaterialNumberText.text = "x" + data_.materialNumber;

            // renewDate is nullable; without a condition or date the exchange has no deadline.
            if (data_.condition != null && data_.condition.renewDate != null)
            {
                // Once the deadline has passed the span below is negative, and GetRemainDays falls
                // through to its zero-minutes text.
                if (data_.condition.renewDate <= System.DateTime.Now)
                {
                    refuse = "期間終了";
                }
                var span = data_.condition.renewDate.Value - System.DateTime.Now;
                RemainTime.SetActive(true);
                RemainTimeText.text = GetRemainDays(span);
            }
            else
            {
                RemainTimeText.text = "無期限";
            }
            dmItemSet values;
            // A material the player does not hold counts as zero, so it is refused only when the
            // exchange needs more than zero.
            if (dmPlayer.Instance.items.TryGetValue(data_.material, out values))
            {
                if (values.number < data_.materialNumber)
                {
                    refuse = "素材不足";
                }
            }
            else
            {
                if (data_.materialNumber > 0)
                {
                    refuse = "素材不足";
                }
            }
            // Each check overwrites the previous one, so the shown reason follows this priority:
            // reaching the exchange limit, then missing material, then an ended period.
            if (data_.condition != null && data_.condition.isLimit(data_.counter))
            {
                refuse = "交換上限";
            }
            if (refuse != null)
            {
                RefuseText.text = refuse;
                RefuseImage.gameObject.SetActive(true);
            }
            else
            {
                RefuseText.text = string.Empty;
                RefuseImage.gameObject.SetActive(false);
            }
            var button = GetComponent<Button>();
            // Any refusal disables the button, which also stops OnClick from firing.
            button.interactable = (refuse == null);
        }

        public void UpdateCounter(int value)
        {
            // value is added to the current counter, and SetupSub then recomputes the remaining
            // count and the limit refusal.
            data_.SetCounter(data_.counter + value);
            SetupSub();
        }

        /// <summary>
        /// Each null check ends the coroutine early, so without a product resource the material
        /// icon is not loaded either.
        /// </summary>
        IEnumerator LoadImage(dmItemFrameResource frameResource)
        {
            if (data_ == null)
                yield break;

            if (data_.product == null)
                yield break;

            if (data_.product.resource == null)
                yield break;

            yield return data_.product.resource.Load<Texture2D>((t, r, m) =>
            {
                if (t != null)
                {
                    var sp = Sprite.Create(t, new Rect(0f, 0f, t.width, t.height), Vector2.zero);
                    ProductImage.sprite = sp;
                    // Frame and background sprites are chosen by the product's rarity, and only
                    // once its texture has loaded.
                    ProductFrameImage.sprite = frameResource.GetItemFrameSprite(data_.product.rarity);
                    ProductBgImage.sprite = frameResource.GetItemBgSprite(data_.product.rarity);
                }
            }
            );

            // The material id is looked up in the item data set for its bundle, icon name and
            // rarity; unknown ids leave the material images unchanged.
            var spec = dmItemDataSet.Get().Find(data_.material);
            if (spec != null)
            {
                yield return dmBundleManager.Get().LoadAsset<Texture2D>("itemicon/", spec.bundle, spec.icon, (t, r, m) =>
                {
                    if (t != null)
                    {
                        var sp = Sprite.Create(t, new Rect(0f, 0f, t.width, t.height), Vector2.zero);
                        MaterialImage.sprite = sp;
                        MaterialFrameImage.sprite = frameResource.GetItemFrameSprite(spec.rarity);
                        MaterialBgImage.sprite = frameResource.GetItemBgSprite(spec.rarity);
                    }
                }
                );
            }
        }

        /// <summary>
        /// Picks the largest whole unit and truncates, so 1.9 days shows 1 day, 90 minutes shows 1
        /// hour, and anything under a minute shows zero minutes.
        /// </summary>
        string GetRemainDays(System.TimeSpan span)
        {
            if (span.TotalDays >= 1.0)
            {
                return "あと" + (int)span.TotalDays + "日";
            }
            if (span.TotalHours >= 1.0)
            {
                return "あと" + (int)span.TotalHours + "時間";
            }
            if (span.TotalMinutes >= 1.0)
            {
                return "あと" + (int)span.TotalMinutes + "分";
            }
            return "あと0分";
        }

        string GetRemainNumberText(dmItemlizeData data)
        {
            // A limit of 0 means unlimited; otherwise the remaining count is clamped at 0, so
            // limit 5 with counter 7 shows 0.
            if (data.condition == null || data.condition.limit == 0)
            {
                return string.Empty;
            }
            else
            {
                var remain = data.condition.limit - data.counter;
                if (remain < 0)
                    remain = 0;
                return remain.ToString();
            }
        }

        string GetRemainText(dmItemlizeData data)
        {
            if (data.condition == null || data.condition.limit == 0)
            {
                return "　無制限";
            }
            else
            {
                return "残";
            }
        }

        public void OnClick()
        {
            if (onclick_ != null)
            {
                onclick_(this, data_);
            }
        }

        System.Collections.IEnumerator UpdateText()
        {
            while (true)
            {
                // Refreshes every 30 seconds for as long as the object is alive.
                yield return new WaitForSeconds(30);
                SetupSub();
            }
        }
    }
}
