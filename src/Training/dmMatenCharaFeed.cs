/*
 * Shows one required item: its icon, rarity frame, owned count and required count, greyed out when
 * too few are owned. Setup only stores the values and clears initialized_. The next Update then
 * calls Initialize to fill the widgets, so a repeated Setup repaints the slot on the following
 * frame. The icon loads in a coroutine only when the item data has not loaded it yet.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections;

using TMPro;

namespace Training
{
    public class dmMatenCharaFeed : MonoBehaviour
    {
        public Image IconImage;
        public Image FrameImage;
        public Image BgImage;
        public Image GrayoutImage;
        public TextMeshProUGUI NameText;
        public TextMeshProUGUI CountText;
        public TextMeshProUGUI RequireText;

        private dmItemFrameResource frameResource;
        private dmItemSet item;
        private dmItemData data;
        private int requireCount;
        private bool grayout;

        private bool initialized_ = false;

        /// <summary>
        /// Looks the item up in the player's inventory; an item the player does not hold becomes a
        /// set with count 0.
        /// </summary>
        public void Setup(dmItemFrameResource frameResource, int itemNo, int requireCount)
        {
            dmItemSet itemSet = null;
            if (!dmPlayer.Instance.items.TryGetValue(itemNo, out itemSet))
            {
                itemSet = new dmItemSet(itemNo, 0);
            }

            Setup(frameResource, itemSet, requireCount);
        }
        public void Setup(dmItemFrameResource frameResource, dmItemSet item, int requireCount)
        {
            this.gameObject.SetActive(true);
            this.frameResource = frameResource;
            this.item = item;
            this.requireCount = requireCount;
            // With 3 owned and 5 required, grayout is true, and Initialize also tints the count.
            grayout = (item.number < requireCount);
            
        initialized_ = false;

        }

        /// <summary>
        /// Waits for a stored item, so an instance that never got Setup stays untouched.
        /// </summary>
        private void Update()
        {
            if (initialized_ == false && this.item != null)
            {
                Initialize();
            }
        }

        private IEnumerator LoadIcon()
        {
            // The icon is hidden while loading, so a stale sprite is not shown.
            if (data.loaded == false)
            {
                this.IconImage.gameObject.SetActive(false);
                yield return data.LoadIcon();
                this.IconImage.gameObject.SetActive(true);
            }
            this.IconImage.sprite = data.sprite;
        }

        private void Initialize()
        {
            Color requireColor = (item.number < requireCount) ? new Color(1.0f, 87.0f / 255.0f, 87.0f / 255.0f) : Color.white;
            // The item data returned here is used without a null check, so the item number must
            // exist in dmItemDataSet.
            data = dmItemDataSet.Get().Find(item.no);

            this.FrameImage.sprite = frameResource.GetItemFrameSprite(data.rarity);
            this.BgImage.sprite = frameResource.GetItemBgSprite(data.rarity);

            this.NameText.text = data.name;
            this.CountText.text = item.number.ToString();
            this.CountText.color = requireColor;
            this.RequireText.text = requireCount.ToString();
            this.GrayoutImage.gameObject.SetActive(grayout);

            StartCoroutine(LoadIcon());

            initialized_ = true;
        }
    }

}
