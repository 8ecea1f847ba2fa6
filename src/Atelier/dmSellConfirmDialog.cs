/*
 * Confirmation dialog for selling a set of characters. It shows the sale count, the maso gained,
 * mana stone counts by index and one list row per character. The owner calls Setup and then polls
 * done and apply; Update builds the list once, on the first frame where materials are set. Both
 * buttons only set flags, and the owner must call Close itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Atelier
{
    public class dmSellConfirmDialog : MonoBehaviour
    {

        [SerializeField]
        ScrollRect SellScrollView;
        [SerializeField]
        RectTransform SellContents;
        [SerializeField]
        dmCharaMaterialList SellMaterialPrefab;

        [SerializeField]
        TextMeshProUGUI SellCountText;
        [SerializeField]
        TextMeshProUGUI GetMasoText;
        [SerializeField]
        TextMeshProUGUI[] ManaStoneTexts;

        [SerializeField]
        Button ApplyButton;
        [SerializeField]
        Button CancelButton;

        IEnumerable<dmCharacter> materials_;
        int[] manastone_;
        int getmaso_;
        int sellcount_;

        bool done_ = false;
        public bool done
        {
            get { return done_; }
        }

        bool apply_ = false;
        public bool apply
        {
            get { return apply_; }
        }
        // Use this for initialization
        void Start()
        {
            ApplyButton.onClick.AddListener(OnApply);
            CancelButton.onClick.AddListener(OnCancel);

            // Start fills the same texts as Initialize, so the values appear whether Setup ran
            // before or after Start.
            SellCountText.text = sellcount_.ToString();
            // The "#,0" format adds group separators using the current culture, so 12345 shows as
            // 12,345 in English cultures.
            GetMasoText.text = getmaso_.ToString("#,0");
            for (int i = 0; i < ManaStoneTexts.Length; ++i)
            {
                // Labels with no matching entry, or all of them when manastone_ is null, are left
                // blank.
                if (manastone_ != null && i < manastone_.Length)
                {
                    ManaStoneTexts[i].text = manastone_[i].ToString();
                }
                else
                {
                    ManaStoneTexts[i].text = string.Empty;
                }
            }
        }

        bool initialize_;
        // Update is called once per frame
        void Update()
        {
            // Waits for Setup to supply materials, then builds the list only once.
            if (!initialize_)
            {
                if (materials_ != null)
                {
                    Initialize();
                }
            }
        }

        void Initialize()
        {
            SellCountText.text = sellcount_.ToString();
            GetMasoText.text = getmaso_.ToString("#,0");
            for (int i = 0; i < ManaStoneTexts.Length; ++i)
            {
                if (manastone_ != null && i < manastone_.Length)
                {
                    ManaStoneTexts[i].text = manastone_[i].ToString();
                }
                else
                {
                    ManaStoneTexts[i].text = string.Empty;
                }
            }
            // リスト作成
            foreach (var material in materials_)
            {
                // Each character gets its own row instantiated under the scroll content.
                var list = Instantiate(SellMaterialPrefab, SellContents);
                list.Setup(material);
            }

            initialize_ = true;
        }

        /// <summary>
        /// 売却実行
        /// </summary>
        void OnApply()
        {
            done_ = true;
            // apply tells the owner which button set done.
            apply_ = true;
        }
        /// <summary>
        /// キャンセル
        /// </summary>
        void OnCancel()
        {
            done_ = true;
            apply_ = false;
        }
        /// <summary>
        /// 閉じる
        /// </summary>
        public void Close()
        {
            // アニメーション
            var animator = GetComponent<Animator>();
            if (animator != null)
            {
                animator.SetTrigger("window_close");
                Destroy(gameObject, 0.3f);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// 作成
        /// </summary>
        public void Setup(IEnumerable<dmCharacter> materials, int[] manastone, int getmaso, int sellcount)
        {
            materials_ = materials;
            manastone_ = manastone;
            getmaso_ = getmaso;
            sellcount_ = sellcount;
            done_ = false;
            apply_ = false;
            // Clearing initialize_ makes Update run Initialize on the next frame with these
            // values.
            initialize_ = false;
        }
    }
}
