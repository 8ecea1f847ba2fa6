/*
 * Shows the item received from an exchange. Setup displays the product name and total count and
 * starts loading the icon. The OK button plays the close animation when an Animator exists and
 * calls Close 0.3 seconds later. Close destroys the dialog and then invokes the close callback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Atelier
{
    public class dmItemlizeResultDialog : MonoBehaviour
    {
        [SerializeField]
        Image ItemImage;
        [SerializeField]
        Image FrameImage;
        [SerializeField]
        Image BgImage;
        [SerializeField]
        TextMeshProUGUI ItemNameText;
        [SerializeField]
        TextMeshProUGUI ItemNumberText;
        [SerializeField]
        Button OkButton;
        [SerializeField]
        dmItemFrameResource FrameResource;

        System.Action onclose_;

        public void Setup(dmRewardData product, int number, System.Action call)
        {
            // The total is the per-exchange amount times the count, so 2 times 3 shows "x6"; a
            // total of 1 or less shows no count.
            int total = product.number * number;
            StartCoroutine(LoadData(product));
            ItemNameText.text = product.name;
            ItemNumberText.text = total <= 1 ? string.Empty : "x" + total;
            onclose_ = call;
        }

        // Use this for initialization
        void Start()
        {
            OkButton.onClick.AddListener(OnClick);
        }

        void OnClick()
        {
            // アニメーション
            var animator = GetComponent<Animator>();
            if (animator != null)
            {
                animator.SetTrigger("window_close");
                // Invoke looks Close up by its name string, so renaming Close stops this call from
                // finding it.
                Invoke("Close", 0.3f);
            }
            else
            {
                Close();
            }
        }
        void Close()
        {
            // Destroy only takes effect after the current frame's updates, so the callback below
            // still runs.
            Destroy(gameObject);
            if( onclose_ != null)
            {
                onclose_();
            }
        }

        IEnumerator LoadData(dmRewardData product)
        {
            yield return product.resource.Load<Texture2D>((t, r, m) =>
            {
                if (t != null)
                {
                    var sp = Sprite.Create(t, new Rect(0f, 0f, t.width, t.height), Vector2.zero);
                    ItemImage.sprite = sp;
                    BgImage.sprite = FrameResource.GetItemBgSprite(product.rarity);
                    FrameImage.sprite = FrameResource.GetItemFrameSprite(product.rarity);
                }
            }
            );
        }
    }
}
