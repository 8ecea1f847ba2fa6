/*
 * Email entry dialog. On apply it checks that both fields match and that the address has an '@'
 * that is not its first or last character, then sends a My.Code request. Success spawns the
 * success prefab and closes the dialog; failure spawns the failure prefab and allows another try.
 * interactive_ blocks double submission while a request or close is in progress.
 */
using UnityEngine;
using UnityEngine.UI;
using Api;
using My = Api.My;
using TMPro;

namespace MyRoom
{
    public class dmCodeDialog : MonoBehaviour
    {
        public TMP_InputField MailAddrText;
        public TMP_InputField MailConfirmText;
        public Button ApplyButton;
        public Button CancelButton;
        public GameObject SuccessDialogPrefab;
        public GameObject FailureDialogPrefab;
        /// <summary>
        /// False until Start runs, while a request is pending, and once closing has begun; every
        /// click handler returns early while it is false.
        /// </summary>
        bool interactive_;


        void Start()
        {
            ApplyButton.onClick.AddListener(OnClickApply);
            CancelButton.onClick.AddListener(OnClickCancel);
            interactive_ = true;
        }

        void OnClickApply()
        {
            if (!interactive_) {
                return;
            }
            interactive_ = false;
            // E.g. "a@b" passes both checks, while "@b", "ab@" and "ab" are rejected as invalid.
            if (MailAddrText.text != MailConfirmText.text) {
                dmConfirmDialog.Create("異なるメールアドレスが入力されています。同一のメールアドレスを入力してください", "閉じる", false);
                interactive_ = true;
            }
            else if (!MailAddrText.text.Contains("@") ||
                MailAddrText.text.StartsWith("@") ||
                MailAddrText.text.EndsWith("@")) {
                dmConfirmDialog.Create("無効なメールアドレスが入力されています。入力内容をご確認ください", "閉じる", false);
                interactive_ = true;
            }
            else {
                CallApi.Call(this, new My.Code(MailAddrText.text), (api, status) => {
                    // Result dialogs are parented to the GameObject named "Canvas".
                    var parent = GameObject.Find("Canvas").GetComponent<RectTransform>();
                    if (status == Status.success) {
                        Instantiate(SuccessDialogPrefab, parent);
                        Close();
                    }
                    else {
                        Instantiate(FailureDialogPrefab, parent);
                        interactive_ = true;
                    }
                });
            }
        }

        void OnClickCancel()
        {
            if (!interactive_) {
                return;
            }
            interactive_ = false;
            Close();
        }

        /// <summary>
        /// With an Animator, this fires the window_close trigger and delays the destroy by 0.3 s so
        /// the animation can play; without one, the dialog is destroyed at once.
        /// </summary>
        void Close()
        {
            var animator = GetComponent<Animator>();
            if (animator != null) {
                animator.SetTrigger("window_close");
                Destroy(gameObject, .3f);
            }
            else {
                Destroy(gameObject);
            }
        }
    }
}
