/*
 * Fills an event quest button with its title and caption, and shows a caption image in place of
 * the text once that image loads. It counts down to an end date, which Initialize takes from the
 * quest's condition or from a group's first child. After that, each Execute call past the
 * scheduled time refreshes the remaining time about once a second. Once the date has passed, the
 * button's status is set to Hidden unless debug display is on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;


namespace Ready
{
    public class dmQuestEventButton : dmQuestButton
    {
        public TextMeshProUGUI TitleText;
        public TextMeshProUGUI CaptionText;
        public Image CaptionImage;
        public TextMeshProUGUI RemainTimeText;

        /// <summary>
        /// Null when no renew date is found; the remaining-time text is then hidden.
        /// </summary>
        private System.Nullable<System.DateTime> endDate;

        /// <summary>
        /// Time of the next refresh; zero turns refreshing off.
        /// </summary>
        private float update_remaintime;

        protected override void Initialize()
        {
            base.Initialize();

            TitleText.text = spec.name;

            CaptionText.gameObject.SetActive(false);
            CaptionImage.gameObject.SetActive(false);
            if (spec.captionImage != null)
            {
                StartCoroutine(LoadCaptionImage());
            }
            else
            {
                CaptionText.text = spec.caption;
                CaptionText.gameObject.SetActive(true);
            }

            //残り時間表示用イベント終了日を探す
            if (spec.condition != null)
            {
                endDate = spec.condition.renewDate;
            }
            else
            if (spec.kind == dmQuestBaseData.Kind.Group
                && spec.group.childData.Count > 0
                && spec.group.childData[0].condition != null
                )
            {
                endDate = spec.group.childData[0].condition.renewDate;
            }

            if (endDate != null)
            {
                UpdateRemainText();
                update_remaintime = Time.time + 1.0f;
            }
            else
            {
                RemainTimeText.gameObject.SetActive(false);
                update_remaintime = 0;
            }
        }

        protected override void Execute()
        {
            if (update_remaintime != 0 && Time.time >= update_remaintime)
            {
                UpdateRemainText();
            }
        }

        private void UpdateRemainText()
        {
            // In the ended branch the refresh time is not advanced, so each later Execute call
            // comes back to this branch.
            if (endDate.Value < System.DateTime.Now)
            {
                //終了した
                if (Config.Get().debugDisplay)
                {
                    RemainTimeText.text = "終了";
                }
                else
                {
                    UpdateStatus(dmQuestData.Status.Hidden);
                }
            }
            else
            {
                // Reschedules the next refresh one second ahead.
                RemainTimeText.text = "あと" + TimeFormatter.RemainTime(endDate.Value - System.DateTime.Now, false);
                update_remaintime = Time.time + 1.0f;
            }
        }

        private IEnumerator LoadCaptionImage()
        {
            dmResourceData res = dmResourcePath.Parse(spec.captionImage, "questicon/");
            // If loading fails, the caption text is shown instead. Initialize hides both the image
            // and the text until this result arrives.
            yield return res.LoadImage(CaptionImage, (r) =>
            {
                if (r)
                {
                    CaptionImage.gameObject.SetActive(true);
                    CaptionText.gameObject.SetActive(false);
                }
                else
                {
                    CaptionImage.gameObject.SetActive(false);
                    CaptionText.text = spec.caption;
                    CaptionText.gameObject.SetActive(true);
                }
            });
        }
    }
}
