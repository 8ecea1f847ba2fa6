/*
 * Extra confirmation shown before characters of rarity 4 or more are used as materials. As with
 * the main confirmation, the caller polls done, reads apply and then calls Close.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Atelier
{
    /// <summary>
    /// レア4の素材に使おうとした時に表示する確認ビュー
    /// </summary>
    public class dmCorelizeConfirmRare4Dialog : MonoBehaviour
    {
        [SerializeField]
        private Button ApplyButton;
        [SerializeField]
        private Button CancelButton;

        /// <summary>
        /// 適用フラグ
        /// </summary>
        private bool apply_ = false;
        /// <summary>
        /// 完了フラグ
        /// </summary>
        private bool done_ = false;

        public bool apply { get { return apply_; } }
        public bool done { get { return done_; } }

        public void Close()
        {
            var animator = GetComponent<Animator>();
            if (animator != null)
            {
                animator.SetTrigger("window_close");
                // Destruction waits 0.3 seconds so the close animation can play; without an
                // Animator the object is destroyed at once.
                Destroy(this.gameObject, 0.3f);
            }
            else Destroy(this.gameObject);
        }

        void Start()
        {
            ApplyButton.onClick.AddListener(OnClickApply);
            CancelButton.onClick.AddListener(OnClickCancel);
        }

        void OnClickApply()
        {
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
