/*
 * Asks the player to confirm ending a friendship. Create stores the row and the callback. Apply
 * invokes that callback with the row and then closes, while Cancel only closes. Both close paths
 * play window_close and destroy after 0.3 seconds when an Animator exists, otherwise destroy at
 * once.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Friend
{
    public class dmFriendReleaseConfirmDialog : MonoBehaviour
    {
        public Button ApplyButton;
        public Button CancelButton;

        /// <summary>
        /// 生成
        /// </summary>
        /// <param name="prefab"></param>
        /// <param name="parent"></param>
        /// <param name="item"></param>
        /// <param name="go"></param>
        /// <returns></returns>
        public static dmFriendReleaseConfirmDialog Create(dmFriendReleaseConfirmDialog prefab, RectTransform parent, dmFriendListItem item, Action<dmFriendListItem> go)
        {
            var dialog = Instantiate(prefab, parent);
            dialog.item_ = item;
            dialog.call_ = go;
            return dialog;
        }


        private Action<dmFriendListItem> call_;
        private dmFriendListItem item_;

        private void Start()
        {
            // 承認を押したとき
            ApplyButton.onClick.AddListener(OnClickApply);
            // いいえを押したとき
            CancelButton.onClick.AddListener(OnClickCancel);
        }

        // 承認を押したとき
        private void OnClickApply()
        {
            // The stored row is handed back so the caller knows which friend to release.
            call_(item_);
            Close();
        }

        // いいえを押したとき
        private void OnClickCancel()
        {
            Close();
        }

        private void Close()
        {
            var anim = GetComponent<Animator>();
            if (anim != null)
            {
                anim.SetTrigger("window_close");
                Destroy(gameObject, 0.3f);
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }
}
