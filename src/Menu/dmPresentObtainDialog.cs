/*
 * Result dialog shown after presents are claimed. Setup builds its text from the obtain response,
 * merging rewards with the same genre and number field into one line, and Start plays the
 * achievement sound. The close button only sets done. The caller polls done and then calls Close,
 * which plays the close animation and destroys the dialog 0.2 s later.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Menu
{
    [RequireComponent(typeof(Animator))]
    public class dmPresentObtainDialog : MonoBehaviour
    {
        public TextMeshProUGUI PresentText;
        public Button CloseButton;

        bool done_ = false;

        public bool done { get { return done_; } }

        class MessageItem
        {
            public string name;
            public int number;
            public dmRewardData.Genre genre;

            private dmRewardData reward_;

            public MessageItem(dmRewardData reward)
            {
                reward_ = reward;
            }

            /// <summary>
            /// Matches by genre and no only. The quantity does not take part.
            /// </summary>
            public bool Match(MessageItem other)
            {
                return reward_.genre == other.reward_.genre && reward_.no == other.reward_.no;
            }

            public void Merge( MessageItem other )
            {
                // Replaces the wrapped reward with one holding the summed quantity. For example, 3
                // and 2 of the same item become one entry of 5, shown as the name, "x" and 5 when
                // the reward displays numbers.
                reward_ = new dmRewardData(reward_.genre, reward_.no, reward_.number + other.reward_.number);
            }

            public override string ToString()
            {
                return reward_.isDisplayNumber ? reward_.name + "x" + reward_.number.ToString() : reward_.name;
            }
        }
        public void Setup(Api.Present.Obtain api)
        {
            var str = GetMessage(api);
            PresentText.text = str;
        }

        public void Close()
        {
            StartCoroutine(WindowClose());

        }

        /// <summary>
        /// API結果からメッセージを作成
        /// </summary>
        private string GetMessage(Api.Present.Obtain api)
        {
            var messages = new List<MessageItem>();
            foreach (var reward in api.rewards)
            {
                var item = new MessageItem(reward);
                // Keeps first-seen order. Later duplicates fold into the earlier line.
                int merge_index = messages.FindIndex((MessageItem m) => { return m.Match(item); });
                if(merge_index >= 0)
                {
                    messages[merge_index].Merge(item);
                }
                else
                {
                    messages.Add(item);
                }
            }
            bool first = true;

            StringBuilder sb = new StringBuilder();

            foreach (var m in messages)
            {
                // Lines are joined with newlines, with none at the end.
                if (first)
                {
                    first = false;
                }
                else
                {
                    sb.Append("\n");
                }
                sb.Append(m.ToString());
            }


            return sb.ToString();
        }

        void Start()
        {
            dmSe.Instance.Play(dmSe.Achievement.clip);
            CloseButton.onClick.AddListener(OnClick);
        }

        void OnClick()
        {
            // Disabled so the button cannot be pressed again while the caller closes the dialog.
            CloseButton.interactable = false;
            done_ = true;
        }

        IEnumerator WindowClose()
        {
            GetComponent<Animator>().SetTrigger("window_close");
            yield return new WaitForSeconds(0.2f);
            Destroy(this.gameObject);
        }
    }
}
