/*
 * Asks whether to deny a friend request. Create stores a parameterless callback. Go runs it and
 * then closes, and Cancel just closes. Closing plays window_close with a 0.3 second delayed
 * destroy when an Animator is attached.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Friend
{
    public class dmFriendRequestDenyConfirmDialog : MonoBehaviour
    {
        public Button GoButton;
        public Button CancelButton;

        /// <summary>
        /// ダイアログ生成
        /// </summary>
        /// <param name="prefab">プレハブ</param>
        /// <param name="parent">親</param>
        /// <param name="call">はいを押したときのイベント</param>
        /// <returns></returns>
        public static dmFriendRequestDenyConfirmDialog Create(dmFriendRequestDenyConfirmDialog prefab, RectTransform parent, Action call)
        {
            var dialog = Instantiate(prefab, parent);
            dialog.call = call;
            return dialog;
        }

        private Action call;

        private void Start()
        {
            GoButton.onClick.AddListener(OnClickGo);
            CancelButton.onClick.AddListener(OnClickCancel);
        }

        private void OnClickGo()
        {
            // The callback runs before the close starts, so the caller's work begins while the
            // dialog animates out.
            call();
            Close();
        }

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
