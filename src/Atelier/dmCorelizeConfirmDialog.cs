/*
 * Confirmation dialog that lists the characters chosen as materials, together with their count.
 * The caller instantiates it, calls Setup, then polls done each frame and reads apply to learn
 * whether the player confirmed or cancelled. The dialog never closes itself, so the caller must
 * call Close. The material rows are built in Update on the first frame after Setup has supplied a
 * list.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using System.Collections.Generic;

namespace Atelier
{
    /// <summary>
    /// 究極兵器合成時の確認ダイアログ
    /// </summary>
    public class dmCorelizeConfirmDialog : MonoBehaviour
    {
        /// <summary>
        /// 素材一覧のスクロールビュー
        /// </summary>
        [SerializeField]
        private ScrollRect ScrollView;
        /// <summary>
        /// 素材キャラの一覧コンテンツ
        /// </summary>
        [SerializeField]
        private RectTransform Contents;
        /// <summary>
        /// 素材キャラのプレハブ
        /// </summary>
        [SerializeField]
        private dmCharaMaterialList CharaPrefab;
        /// <summary>
        /// 素材数のテキスト
        /// </summary>
        [SerializeField]
        private TextMeshProUGUI CountText;
        /// <summary>
        /// 適用ボタン
        /// </summary>
        [SerializeField]
        private Button ApplyButton;
        /// <summary>
        /// キャンセルボタン
        /// </summary>
        [SerializeField]
        private Button CancelButton;

        /// <summary>
        /// 素材にするキャラのリスト
        /// </summary>
        private IEnumerable<dmCharacter> charas_;
        /// <summary>
        /// 素材にするキャラの数
        /// </summary>
        private int counter_;
        // 適用フラグ
        private bool apply_ = false;
        // 完了フラグ
        private bool done_ = false;
        // 初期化完了フラグ
        private bool initialized_ = false;

        /// <summary>
        /// 完了フラグ
        /// </summary>
        public bool done { get { return done_; } }
        /// <summary>
        /// 適用フラグ
        /// </summary>
        public bool apply { get { return apply_; } }

        /// <summary>
        /// データの設定
        /// </summary>
        /// <param name="charas"></param>
        /// <param name="charanum"></param>
        public void Setup(IEnumerable<dmCharacter> charas, int charanum)
        {
            // Setup only stores the data and the rows are built later by Update, so it can be
            // called right after Instantiate.
            charas_ = charas;
            counter_ = charanum;

            // すでに初期化済かどうか
            initialized_ = false;
        }
        /// <summary>
        /// ダイアログを閉じる
        /// </summary>
        public void Close()
        {
            var animator = GetComponent<Animator>();
            if (animator != null)
            {
                animator.SetTrigger("window_close");
                // The 0.3 second delay leaves time for the close animation before the object is
                // destroyed.
                Destroy(this.gameObject, 0.3f);
            }
            else Destroy(this.gameObject);
        }

        void Start()
        {
            ApplyButton.onClick.AddListener(OnClickApply);
            CancelButton.onClick.AddListener(OnClickCancel);

            // Start can run after Setup in the same frame, so the count appears here even before
            // Initialize runs, which sets it again.
            CountText.text = counter_.ToString();
        }

        void Update()
        {
            // Once initialized_ is true, Update does nothing; calling Setup again resets the flag,
            // and rows for the new list are built on the next frame.
            if (!initialized_ && charas_ != null) Initialize();
        }

        void Initialize()
        {
            CountText.text = counter_.ToString();

            foreach (dmCharacter chara in charas_)
            {
                var charaList = GameObject.Instantiate(CharaPrefab, Contents);
                charaList.Setup(chara);
            }

            initialized_ = true;
        }

        void OnClickApply()
        {
            // Both buttons set done; apply tells the polling caller which of the two was pressed.
            apply_ = true;
            done_ = true;
        }
        void OnClickCancel()
        {
            apply_ = false;
            done_ = true;
        }
    }
}
