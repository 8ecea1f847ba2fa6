/*
 * An album entry button. Setup stores the data and a callback. Start waits for the data, runs the
 * overridable Initialize, which shows a caution marker and a grayed-out sprite when the entry
 * cannot be clicked, and only then attaches the click handler. Clicks on entries whose canClick is
 * false are ignored.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;

namespace MyRoom
{
    public class dmAlbumButton : MonoBehaviour
    {
        public GameObject NonScenarioCaution;
        public Sprite GrayoutSprite;

        private dmAlbumData data_;
        private Action<dmAlbumButton> call_;

        public dmAlbumData data { get { return data_; } }

        public void Setup(dmAlbumData data, Action<dmAlbumButton> call)
        {
            data_ = data;
            call_ = call;
        }

        IEnumerator Start()
        {
            // Start may run before Setup, so it waits one frame at a time until data is set.
            while (data == null)
            {
                yield return null;
            }
            yield return Initialize();
            Button button = GetComponent<Button>();
            // The listener is attached only after Initialize finishes, so clicks before that do
            // nothing.
            button.onClick.AddListener(OnClick);
        }

        void OnClick()
        {
            if (!data.canClick)
            {
                return;
            }

            if (call_ != null)
            {
                call_(this);
            }
        }

        protected virtual IEnumerator Initialize()
        {
            // The same canClick flag is checked again on every click.
            if (!data.canClick)
            {
                NonScenarioCaution.SetActive(true);
                GetComponent<Image>().sprite = GrayoutSprite;
            }
            else
            {
                NonScenarioCaution.SetActive(false);
            }
            yield return null;
        }
    }
}
