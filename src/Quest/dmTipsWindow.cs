/*
 * Shows a loading-screen tips panel. It starts at a random quest-loading tip and steps through
 * tips by button or automatically. Each tip fills the title and either an image-plus-text or a
 * text-only layout. Navigation uses a two-way enumerator that falls back to Reset when a move
 * fails. The loading flag is set when a tip change starts and cleared 0.4 s after its content is
 * applied, and it blocks Next and Prev so slides and loads never overlap.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using TMPro;

namespace Quest
{
    public class dmTipsWindow : MonoBehaviour
    {
        public CanvasGroup TipsGroup;
        public TextMeshProUGUI TitleText;
        public TextMeshProUGUI BodyWithImage;
        public TextMeshProUGUI BodyOnlyText;
        public Image ScreenShotImage;
        public Image ScreenShotFrameImage;

        public Button NextButton;
        public Button PrevButton;

        public Sprite TransparentSprite;

        public TextMeshProUGUI ProgressMessageText;

        Animator slider;

        dmTipsDataSet.ITwoWayEnumrator<dmTipsData> tips;
        /// <summary>
        /// True while the first image load or a tip change is in progress; OnClickNext and
        /// OnClickPrev return early while it is set.
        /// </summary>
        bool loading;

        //*******************************************************************************
        public void Close()
        {
            // With an Animator, the close animation gets 0.3 s before the object is destroyed;
            // without one the object goes at once.
            Animator animator = GetComponent<Animator>();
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

        //*******************************************************************************
        IEnumerator Start()
        {
            NextButton.onClick.AddListener(() => OnClickNext());
            PrevButton.onClick.AddListener(() => OnClickPrev());

            slider = TipsGroup.GetComponent<Animator>();

            int maxno = dmTipsDataSet.GetTipsMaxNo(dmTipsData.Genre.QuestLoading);
            // Random.Range with ints excludes the upper bound, so with maxno 5 the starting index
            // is 0 to 4.
            tips = dmTipsDataSet.GetTwoWayEnumrator(dmTipsData.Genre.QuestLoading, UnityEngine.Random.Range(0, maxno));
            dmTipsData data = tips.Current;
            if(data != null)
            {
                TitleText.text = data.title;

                if (data.image != null)
                {
                    BodyWithImage.text = data.body;
                    BodyOnlyText.text = string.Empty;

                    loading = true;

                    // Start waits here for the first image load, so the auto-advance below only
                    // begins after this callback has run.
                    yield return data.LoadData((t) =>
                    {
                        if (t != null)
                        {
                            ScreenShotImage.sprite = Sprite.Create(t, new Rect(0, 0, t.width, t.height), Vector2.zero);
                            ScreenShotFrameImage.gameObject.SetActive(true);
                        }
                        loading = false;

                    });
                }
                else
                {
                    BodyWithImage.text = string.Empty;
                    BodyOnlyText.text = data.body;

                    ScreenShotImage.sprite = TransparentSprite;
                    ScreenShotFrameImage.gameObject.SetActive(false);
                }

                // Auto-advance starts only when a first tip exists; with no tip the panel stays
                // blank and never cycles.
                StartCoroutine(AutoClickRoutine());
            }
            else
            {
                TitleText.text = string.Empty;
                BodyWithImage.text = string.Empty;
                BodyOnlyText.text = string.Empty;

                ScreenShotImage.sprite = TransparentSprite;
                ScreenShotFrameImage.gameObject.SetActive(false);

            }
        }

        //*******************************************************************************
        IEnumerator AutoClickRoutine()
        {
            while (true)
            {
                // Every 7 seconds a Next is attempted; if a load is still running, that tick is
                // skipped rather than queued.
                yield return new WaitForSeconds(7.0f);
                OnClickNext();
            }
        }

        //*******************************************************************************
        public void OnClickNext()
        {
            if (loading)
            {
                return;
            }

            dmTipsData data = null;
            // When MoveNext fails, Reset is called before Current is read, so the tips wrap
            // instead of stopping.
            if (tips.MoveNext())
            {
                data = tips.Current;
            }
            else
            {
                tips.Reset();
                data = tips.Current;
            }

            if (data != null)
            {
                dmSe.Instance.PlayView();
                StartCoroutine(LoadRoutine(data));

                // LoadRoutine first waits 0.4 s, so the new text and image are applied after this
                // slide trigger has had that time to play.
                slider.SetTrigger("left_slide");
                loading = true;
            }
        }

        //*******************************************************************************
        public void OnClickPrev()
        {
            if (loading)
            {
                return;
            }

            dmTipsData data = null;
            // Mirrors OnClickNext but steps backward and slides right; a failed MovePrev also
            // falls back to Reset.
            if (tips.MovePrev())
            {
                data = tips.Current;
            }
            else
            {
                tips.Reset();
                data = tips.Current;
            }

            if (data != null)
            {
                dmSe.Instance.PlayView();
                StartCoroutine(LoadRoutine(data));

                slider.SetTrigger("right_slide");
                loading = true;
            }
        }

        //*******************************************************************************
        IEnumerator LoadRoutine(dmTipsData data)
        {
            yield return new WaitForSeconds(0.4f);

            yield return data.LoadData((t) =>
            {
                // A null texture means no screenshot, so the text-only layout with the transparent
                // sprite is used instead.
                if (t != null)
                {
                    TitleText.text = data.title;
                    BodyWithImage.text = data.body;
                    BodyOnlyText.text = string.Empty;

                    ScreenShotImage.sprite = Sprite.Create(t, new Rect(0, 0, t.width, t.height), Vector2.zero);
                    ScreenShotFrameImage.gameObject.SetActive(true);
                }
                else
                {
                    TitleText.text = data.title;
                    BodyWithImage.text = string.Empty;
                    BodyOnlyText.text = data.body;

                    ScreenShotImage.sprite = TransparentSprite;
                    ScreenShotFrameImage.gameObject.SetActive(false);

                }

                slider.SetTrigger("open");
                // loading stays set for another 0.4 s after the open trigger, so input resumes
                // only then. Invoke finds LoadDone by name, so renaming that method silently stops
                // the unlock.
                Invoke("LoadDone", 0.4f);


            });
        }

        //*******************************************************************************
        void LoadDone()
        {
            loading = false;
        }
    }
}
