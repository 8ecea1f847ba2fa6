/*
 * Announces received presents with up to six reward icons. Setup starts one coroutine for the
 * achievement sound and one per shown reward. loading_ counts the loads still pending, and
 * whichever coroutine brings it to zero triggers the open animation. A click plays the close
 * animation only when nothing is still loading; otherwise the object is destroyed at once. The
 * callback runs in both cases.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;

namespace Menu
{
    public class dmPresentNoticeDialog : MonoBehaviour
    {
        public TextMeshProUGUI CampainTitleText;
        public RectTransform ItemContents;
        public TextMeshProUGUI LimitOverText;
        public Button ClickTarget;
        public dmItemFrameResource frameResource;


        /// <summary>
        /// Each coroutine increments this before its first yield, and all are started inside Setup,
        /// so it cannot reach zero while any started load is still pending.
        /// </summary>
        int loading_ = 0;

        private Action call_;

        void Start()
        {
            ClickTarget.onClick.AddListener(OnClick);
        }

        public void Setup(Api.MainMenu.dmPresentNoticeData data, Action call)
        {
            call_ = call;

            CampainTitleText.text = data.reason;

            // With more than six presents, the overflow text is shown and the extra presents are
            // not displayed.
            LimitOverText.gameObject.SetActive(data.presents.Count > 6);

            StartCoroutine(LoadAchievement());
            int i = 0;
            for (i = 0; i < data.presents.Count && i < 6; ++i)
            {
                StartCoroutine(LoadReward(i, data.presents[i]));
            }
            // Hides the slots after the last present. For example, with 4 presents, slots 4 and 5
            // are hidden.
            for(; i < 6; ++i)
            {
                dmPresentNoticeItem item = GetPresentItem(i);
                if (item != null)
                {
                    item.gameObject.SetActive(false);
                }
            }
        }

        IEnumerator LoadAchievement()
        {
            loading_++;
            yield return dmSe.Achievement.Load();
            if ((--loading_) == 0)
            {
                var animator = GetComponent<Animator>();
                if (animator != null)
                {
                    animator.SetTrigger("window_open");
                }
            }
        }
        IEnumerator LoadReward(int i,dmRewardData reward)
        {
            dmPresentNoticeItem item = GetPresentItem(i);
            if (item == null)
            {
                // A missing slot is skipped without touching the counter.
                yield break;
            }
            loading_++;
            yield return item.Load(reward,frameResource);
            if ((--loading_) == 0)
            {
                var animator = GetComponent<Animator>();
                if (animator != null)
                {
                    animator.SetTrigger("window_open");
                }
            }
        }

        dmPresentNoticeItem GetPresentItem(int i)
        {
            // Slots are children named "ic_present_icon" followed by an index from 0 to 5.
            var t = ItemContents.Find("ic_present_icon" + i.ToString());
            return t.GetComponent<dmPresentNoticeItem>();
        }



        public void OnRewardDisplayStart()
        {
            // No sound plays if the clip has not been loaded.
            if (dmSe.Achievement.clip != null)
            {
                dmSe.Instance.Play(dmSe.Achievement.clip);
            }
        }

        void OnClick()
        {
            Animator animator = GetComponent<Animator>();
            if (animator != null && loading_ == 0)
            {
                animator.SetTrigger("window_close");
                // Destroying after 0.2 s lets the close animation play first.
                Invoke("Close", 0.2f);
            }
            else
            {
                Destroy(this.gameObject);
            }
            if (call_ != null)
            {
                call_();
            }
        }

        void Close()
        {
            Destroy(this.gameObject);
        }
    }
}
