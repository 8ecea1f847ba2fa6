/*
 * Second confirmation whose Apply and Cancel buttons only record the choice: both set done, and
 * apply tells which one was pressed. The owner polls these flags and then calls Close. When an
 * Animator is present, Close lets the close animation play for 0.3 seconds before destroying the
 * dialog.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Atelier
{
    public class dmSellConfirmRare4Dialog : MonoBehaviour
    {
        [SerializeField]
        Button ApplyButton;
        [SerializeField]
        Button CancelButton;

        /// <summary>
        /// Only meaningful once done is true; before any click it reads false.
        /// </summary>
        bool apply_;
        public bool apply
        {
            get { return apply_; }
        }

        bool done_ = false;
        public bool done
        {
            get { return done_; }
        }
        // Use this for initialization
        void Start()
        {
            ApplyButton.onClick.AddListener(OnClickApply);
            CancelButton.onClick.AddListener(OnClickCancel);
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
