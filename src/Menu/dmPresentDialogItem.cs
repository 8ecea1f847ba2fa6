/*
 * One row of the present list. Setup stores the present and a click callback and activates the
 * row. Update then polls until data is set and runs Initialize once, which fills the text and
 * starts loading the icon. The button stays disabled from Start until the icon load finishes. The
 * sprite built from the texture is destroyed when the row is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System;

namespace Menu
{
    [RequireComponent(typeof(Button))]
    public class dmPresentDialogItem : MonoBehaviour
    {
        public Image IconImage;
        public Image FrameImage;
        public Image BgImage;

        public TextMeshProUGUI NameText;
        public TextMeshProUGUI NumberText;
        public TextMeshProUGUI ReasonText;
        public TextMeshProUGUI ExpireDateText;

        public dmItemFrameResource FrameResource;

        private dmPresentData data_;
        private Action<dmPresentDialogItem> call_;

        /// <summary>
        /// Makes sure Initialize runs only on the first Update after Setup has supplied data.
        /// </summary>
        private bool initialized_ = false;

        private Sprite sprite_ = null;
        public dmPresentData  data { get { return data_; } }

        public void Setup( dmPresentData data, Action<dmPresentDialogItem> call )
        {
            data_ = data;
            call_ = call;
            this.gameObject.SetActive(true);
        }

        void Start()
        {
            Button button = GetComponent<Button>();
            button.onClick.AddListener(OnClick);
            // Enabled again only at the end of LoadResource.
            button.interactable = false;

            IconImage.gameObject.SetActive(false);
            FrameImage.gameObject.SetActive(false);
            BgImage.gameObject.SetActive(false);
        }

        void Update()
        {
            if (!initialized_ && data_ != null)
            {
                Initialize();
            }
        }

        void Initialize()
        {
            NameText.text = data_.reward.name;
            NumberText.text = data_.reward.number.ToString();
            ReasonText.text = data_.reason;

            if (data_.limit != null)
            {
                // The remaining time is computed once, from the local clock, at initialization and
                // is not updated afterwards.
                ExpireDateText.text = "あと" + TimeFormatter.RemainTimeShort(data_.limit.Value - DateTime.Now);

            }
            else
            {
                ExpireDateText.text = "なし";
            }
            StartCoroutine(LoadResource());

            initialized_ = true;
        }

        private IEnumerator LoadResource()
        {
            dmResourceData resource = this.data_.reward.resource;

            yield return resource.Load<Texture2D>((Texture2D texture, bool r,string m) => {
                if (texture != null)
                {
                    // The sprite covers the whole texture with its pivot at the bottom-left
                    // corner.
                    sprite_ = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0));
                    IconImage.sprite = sprite_;
                    FrameImage.sprite = FrameResource.GetItemFrameSprite(data.reward.rarity);
                    BgImage.sprite = FrameResource.GetItemBgSprite(data.reward.rarity);
                    IconImage.gameObject.SetActive(true);
                    FrameImage.gameObject.SetActive(true);
                    BgImage.gameObject.SetActive(true);
                }
            });

            // Runs after the load has finished, whether or not a texture arrived. With no texture,
            // the icon, frame and background stay hidden but the row can still be clicked.
            var button = GetComponent<Button>();
            button.interactable = true;
        }

        void OnClick()
        {
            if (call_ != null)
            {
                call_(this);
            }
        }

        void OnDestroy()
        {
            // The sprite came from Sprite.Create and belongs to this row, so it is destroyed along
            // with it.
            if ( sprite_ != null )
            {
                Destroy(sprite_);
                sprite_ = null;
            }
        }

        


    }
}
