/*
 * Reports the result of approving or denying a request. Create fills the message once from the
 * Permit reply, and the close button dismisses it like the other friend dialogs.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Friend
{
    public class dmFriendRequestApplyDoneDialog : MonoBehaviour
    {
        public TMPro.TextMeshProUGUI MessageText;
        public Button CloseButton;


        public static dmFriendRequestApplyDoneDialog Create(dmFriendRequestApplyDoneDialog prefab, RectTransform parent, Api.Friend.Permit api)
        {
            var dialog = Instantiate(prefab, parent);
            dialog.MessageText.text = GetMessage(api);
            return dialog;
        }

        private static string GetMessage(Api.Friend.Permit api)
        {
            // A Done reply gives a became-friends text for apply and a refused text for any other
            // response, both starting with the friend's name; a Done deny sent from the controller
            // gets the refused text. Other results show the server's resultMessage.
            if (api.result == Api.Friend.Permit.Result.Done)
            {
                switch (api.response)
                {
                    case Api.Friend.Permit.Response.apply:
                        return api.friend_name + "\nとフレンドになりました";
                    default:
                        return api.friend_name + "\nからのフレンド承認を拒否しました";
                }
            }
            else
            {
                return api.resultMessage;
            }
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
