/*
 * Notifies that a friendship was ended; Create only instantiates it, and the close button plays
 * window_close and destroys it after 0.3 seconds, or at once without an Animator.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Friend
{
    public class dmFriendReleaseDoneDialog : MonoBehaviour
    {
        public Button CloseButton;

        /// <summary>
        /// ダイアログ生成
        /// </summary>
        /// <param name="prefab"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        public static dmFriendReleaseDoneDialog Create(dmFriendReleaseDoneDialog prefab, RectTransform parent)
        {
            return Instantiate(prefab, parent);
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
                // The delay gives the close animation time to play before the object goes.
                Destroy(gameObject, 0.3f);
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }
}
