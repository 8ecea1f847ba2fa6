/*
 * Shows one encyclopedia or item-list entry: a character or item icon, its No. and count labels, a
 * status overlay, and a button that opens a detail window. The owner calls one Setup overload
 * right after creating the entry to store its data. Start runs as a coroutine and waits until that
 * data exists. It then loads the icon and sets the overlay and the button state for the entry's
 * status. Clicks go through one static flag shared by every entry, so a click on any entry blocks
 * all of them for 0.3 s.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace MyRoom
{
    /// <summary>
    /// {@link MyRoom.dmEncyclopediaListItem}
    /// 図鑑一覧画面上で使用するアイテムアイコンのリスト
    /// </summary>
    public class dmEncyclopediaListItem : MonoBehaviour
    {
        /// <summary>
        /// Item entries use this size for both the frame and the status overlay, so they all line
        /// up at 246 x 246 whatever the prefab layout is.
        /// </summary>
        private static readonly Vector2 ItemFrameSize = new Vector2(246,246);

        /// <summary>
        /// Decides which overlay sprite is shown and whether the button can be pressed.
        /// </summary>
        public enum Status
        {
            /// <summary>
            /// Only the question sprite is shown, and the button is not interactable.
            /// </summary>
            Question,
            /// <summary>
            /// さわると開示できる、かつ、アイコンがグレーアウトしている
            /// </summary>
            Grayout,
            /// <summary>
            /// さわると詳細画面を表示できる
            /// </summary>
            Normal
        }

        public Image CharaImage;
        public Image FrameImage;
        public Image BgImage;
        public Image DivIconImage;
        public Image StatusImage;
        public TextMeshProUGUI DictionaryNoText;
        public TextMeshProUGUI NumberText;
        /// <summary>
        /// Tint of the grayout overlay: white at 0.7 alpha, so the icon stays partly visible.
        /// </summary>
        public Color GrayoutColor = new Color(1.0f,1.0f,1.0f,0.7f);
        public Sprite GrayoutSprite;
        /// <summary>
        /// Fully opaque white, so the question sprite covers the icon completely.
        /// </summary>
        public Color QuestionColor = new Color(1.0f,1.0f,1.0f,1.0f);
        public Sprite QuestionSprite;
        public dmCharacter chara { get { return chara_; } }
        public dmItemData item { get { return item_; } }
        public Status status { get { return status_; } }
        public int dictionary { get { return dictionary_; } }

        public CharaDialog.dmCharaWindow CharaDialogPrefab;
        public dmItemDialog ItemWindowPrefab;
        /// <summary>
        /// Gives the frame and background sprites by rarity. Only item entries use it.
        /// </summary>
        public dmItemFrameResource frameresource;

        private dmCharacter chara_;
        private dmItemData item_;
        private int dictionary_;
        private Status status_;
        /// <summary>
        /// undefined の場合は、画面に出さない。
        /// </summary>
        private int? number_;
        /// <summary>
        /// Static, so it is shared by every entry. A click clears it; WaitDetailWindowDone, or any
        /// Setup call on any entry, sets it again.
        /// </summary>
        private static bool interactive = true;

        /// <summary>
        /// Character overload. It does not clear item_ or number_, and the caller supplies the
        /// dictionary number.
        /// </summary>
        public void Setup(dmCharacter chara, Status status, int dictionary)
        {
            chara_ = chara;
            status_ = status;
            dictionary_ = dictionary;
            interactive = true;
        }

        /// <summary>
        /// Item overload with no count. number_ is null, so the count label stays empty, and the
        /// dictionary number comes from the item.
        /// </summary>
        public void Setup(dmItemData item, Status status)
        {
            item_ = item;
            status_ = status;
            number_ = null;
            dictionary_ = item.dictionary;
            interactive = true;
        }

        /// <summary>
        /// Item overload with a count. The count is shown as "x" plus the number, so 3 becomes
        /// "x3".
        /// </summary>
        public void Setup(dmItemData item, int number, Status status)
        {
            item_ = item;
            status_ = status;
            number_ = number;
            dictionary_ = item.dictionary;
            interactive = true;
        }

        /// <summary>
        /// The button stays disabled until the icon and status are set up. The loop checks once per
        /// frame, so a Setup call that arrives after Start still gets picked up.
        /// </summary>
        private IEnumerator Start()
        {
            GetComponent<Button>().onClick.AddListener(OnClick);
            GetComponent<Button>().interactable = false;

            while (chara_ == null && item_ == null)
            {
                yield return null;
            }

            // If both a character and an item were set, the character branch wins.
            if (chara_ != null)
            {
                yield return SetupChara();
            }
            else if (item_ != null)
            {
                yield return SetupItem();
            }
        }

        /// <summary>
        /// Clears both labels, then waits for the icon to load into CharaImage before setting the
        /// rest, so the overlay goes on after the image is in place.
        /// </summary>
        private IEnumerator SetupChara()
        {
            DictionaryNoText.text = string.Empty;
            NumberText.text = string.Empty;
            yield return dmBundleManager.Get().LoadImage("chara/", chara_.icon_bundle_path, chara_.icon_asset_path, CharaImage);

            // A character with no elem gets no division icon, and the icon object is hidden.
            if (chara_.elem != null)
                DivIconImage.sprite = dmDivisionData.GetIconSprite(chara_.elem.division);
            else DivIconImage.gameObject.SetActive(false);

            // The No. label is shown only for positive numbers; 12 shows as "No.12", and 0 leaves
            // it empty.
            if (dictionary > 0) DictionaryNoText.text = "No."+dictionary;

            switch (status_)
            {
                case Status.Question:
                    // 「？」だけ表示される。
                    StatusImage.gameObject.SetActive(true);
                    StatusImage.sprite = QuestionSprite;
                    StatusImage.color = QuestionColor;
                    GetComponent<Button>().interactable = false;
                    break;
                case Status.Grayout:
                    StatusImage.gameObject.SetActive(true);
                    StatusImage.sprite = GrayoutSprite;
                    StatusImage.color = GrayoutColor;
                    GetComponent<Button>().interactable = true;
                    break;
                case Status.Normal:
                    // さわると詳細画面が表示される。
                    StatusImage.gameObject.SetActive(false);
                    GetComponent<Button>().interactable = true;
                    break;
            }
        }

        /// <summary>
        /// Same flow as SetupChara, with these differences: no division icon, a frame and
        /// background chosen by rarity, and an optional count label.
        /// </summary>
        private IEnumerator SetupItem()
        {
            NumberText.text = string.Empty;
            DictionaryNoText.text = string.Empty;
            yield return dmBundleManager.Get().LoadImage("itemicon/", item_.bundle, item_.icon, CharaImage);

            // アイテムには属性アイコンが表示されない
            DivIconImage.gameObject.SetActive(false);

            // Centres the frame and forces it to the item frame size, replacing the prefab's
            // character layout.
            FrameImage.transform.localPosition = Vector3.zero;
            FrameImage.GetComponent<RectTransform>().sizeDelta = ItemFrameSize;

            FrameImage.sprite = frameresource.GetItemFrameSprite(item_.rarity);
            BgImage.sprite = frameresource.GetItemBgSprite(item_.rarity);

            // dictionary was copied from item.dictionary in Setup, so the test and the text use
            // the same number.
            if (dictionary > 0) DictionaryNoText.text = "No."+item.dictionary;
            if (number_ != null) NumberText.text = "x"+number_;

            // Unlike characters, the Question and Grayout overlays are also centred and resized to
            // the item frame.
            switch (status_)
            {
                case Status.Question:
                    // 「？」だけ表示される。
                    StatusImage.gameObject.SetActive(true);
                    StatusImage.sprite = QuestionSprite;
                    StatusImage.color = QuestionColor;
                    StatusImage.transform.localPosition = Vector3.zero;
                    StatusImage.GetComponent<RectTransform>().sizeDelta = ItemFrameSize;
                    GetComponent<Button>().interactable = false;
                    break;
                case Status.Grayout:
                    StatusImage.gameObject.SetActive(true);
                    StatusImage.sprite = GrayoutSprite;
                    StatusImage.color = GrayoutColor;
                    StatusImage.transform.localPosition = Vector3.zero;
                    StatusImage.GetComponent<RectTransform>().sizeDelta = ItemFrameSize;
                    GetComponent<Button>().interactable = true;
                    break;
                case Status.Normal:
                    // さわると詳細画面が表示される。
                    StatusImage.gameObject.SetActive(false);
                    GetComponent<Button>().interactable = true;
                    break;
            }
        }

        /// <summary>
        /// The flag is cleared, and the 0.3 s timer that restores it is scheduled, before anything
        /// else runs. So a click that opens nothing still blocks every entry for 0.3 s.
        /// </summary>
        public void OnClick()
        {
            if (!interactive) return;
            interactive = false;
            Invoke(nameof(WaitDetailWindowDone), 0.3f);

            if (chara_ != null)
            {
                // Does not open a second character window while one is enabled. The timer above
                // still restores the flag.
                if (CharaDialog.dmCharaWindow.isEnableWindow) return;
                // The window is created under the scene object named "Canvas".
                var window = GameObject.Instantiate(CharaDialogPrefab, GameObject.Find("Canvas").GetComponent<RectTransform>());
                window.Setup(chara_, null);
            }
            else if (item_ != null)
            {
                dmItemDialog.Create(ItemWindowPrefab, GameObject.Find("Canvas").GetComponent<RectTransform>(), item_);
            }
        }

        /// <summary>
        /// Public so that Invoke can call it by name from OnClick.
        /// </summary>
        public void WaitDetailWindowDone()
        {
            interactive = true;
        }
    }
}
