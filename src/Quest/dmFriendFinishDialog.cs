/*
 * Displays a finish message with a title and caption and sets done once its click target is
 * pressed; the owner polls done and destroys it, as dmFriendConfirmDialog does.
 */
using System.Collections;     // IEnumerator
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;           // UGUI
using TMPro;

namespace Quest
{
    public class dmFriendFinishDialog : MonoBehaviour
    {
        public TextMeshProUGUI TitleText;
        public TextMeshProUGUI CaptionText;
        public Button ClickTarget;

        private bool done_;

        public bool done
        {
            get { return done_; }
        }

        public void Setup(string title, string caption)
        {
            TitleText.text = title;
            CaptionText.text = caption;
        }

        void Start()
        {
            ClickTarget.onClick.AddListener(OnClick);
        }

        void OnClick()
        {
            done_ = true;
        }
    }
}
