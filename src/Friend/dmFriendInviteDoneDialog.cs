/*
 * Shows the outcome of a friend invite in a dialog that closes on its button. Create instantiates
 * it under the given parent and fills the message from the invite result and the friend's name.
 * When no message exists for that result, a generic error text is used instead. Closing plays the
 * window_close animation and destroys the object 0.3 seconds later, or destroys it at once without
 * an Animator.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Friend
{
    public class dmFriendInviteDoneDialog : MonoBehaviour
    {
        public TMPro.TextMeshProUGUI MessageText;
        public TMPro.TextMeshProUGUI CompleteText;
        public Button CloseButton;

        /// <summary>
        /// インスタンスの生成
        /// </summary>
        /// <param name="prefab"></param>
        /// <param name="parent"></param>
        /// <param name="name"></param>
        /// <param name="api"></param>
        /// <returns></returns>
        public static dmFriendInviteDoneDialog Create(dmFriendInviteDoneDialog prefab, RectTransform parent, string name, Api.Friend.Invite api)
        {
            var dialog = Instantiate(prefab, parent);
            string msg = Api.Friend.Invite.Result2Japanease(name, api.result);
            // A null message means no text is defined for this result.
            if (msg == null)
            {
                dialog.MessageText.text = "エラーが発生しました。";
            }
            else
            {
                dialog.MessageText.text = msg;
            }

            return dialog;
        }

        private void Start()
        {
            CloseButton.onClick.AddListener(OnClick);
        }

        private void OnClick()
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
