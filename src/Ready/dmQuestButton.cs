/*
 * Drives one quest entry button. Setup gives it a tab, quest data and a click callback, and the
 * first Update after that builds the status badge and lock overlay from the data. Start wires the
 * click and keeps the button disabled until that build runs. UpdateStatus writes a new status back
 * and clears the initialized flag so the next Update rebuilds the visuals. OnClick resets the
 * sprites of tagged buttons, highlights this one and reports the tab and data through the
 * callback.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Ready
{
    [RequireComponent(typeof(Button), typeof(Image))]
    public class dmQuestButton : MonoBehaviour
    {
        public GameObject NewImagePrefab;
        public GameObject ComplateImagePrefab;
        public GameObject ClearImagePrefab;
        public GameObject LockObjectPrefab;
        public Sprite NormalButtonSprite;
        public Sprite SelectButtonSprite;
        public Image CampaignImage;

        dmQuestTab tab_;
        dmQuestBaseData spec_;

        GameObject newImage;
        GameObject complateImage;
        GameObject clearImage;
        GameObject lockObject;

        Action<dmQuestTab, dmQuestBaseData> call_;

        bool initialized_;

        public dmQuestTab tab { get { return tab_; } }
        public dmQuestBaseData spec { get { return spec_; } }

        public bool initialized { get { return initialized_; } }

        public void Setup(dmQuestTab tab, dmQuestBaseData spec, Action<dmQuestTab, dmQuestBaseData> call)
        {
            this.tab_ = tab;
            this.spec_ = spec;
            this.call_ = call;
            // Clearing the flag makes the next Update rebuild the visuals for the new data.
            this.initialized_ = false;
        }

        void Start()
        {
            Button btn = GetComponent<Button>();
            btn.onClick.AddListener(OnClick);
            // Stays disabled until Initialize decides from the status whether the button can be
            // pressed.
            btn.interactable = false;

        }

        private void Update()
        {
            // Initialization waits until Setup has supplied data, and it runs again whenever the
            // flag is cleared.
            if (!initialized_ && spec != null)
            {
                Initialize();
            }

            Execute();
        }

        protected virtual void Initialize()
        {
            GetComponent<Image>().sprite = NormalButtonSprite;

            // Badges from a previous build are removed first so that a rebuild does not stack
            // duplicates. Destroy takes effect at the end of the frame, but the references are
            // dropped now.
            if (newImage != null)
            {
                Destroy(newImage);
                newImage = null;
            }

            if (complateImage != null)
            {
                Destroy(complateImage);
                complateImage = null;
            }

            if (clearImage != null)
            {
                Destroy(clearImage);
                clearImage = null;
            }

            if (lockObject != null)
            {
                Destroy(lockObject);
                lockObject = null;
            }

            RectTransform rectTransform = GetComponent<RectTransform>();
            bool enable = true;
            switch (spec.status)
            {
                // Hidden and Close both show the lock overlay with its text and leave the button
                // disabled. Normal adds no badge.
                case dmQuestData.Status.Hidden:
                case dmQuestData.Status.Close:
                    lockObject = Instantiate(LockObjectPrefab, rectTransform);
                    TextMeshProUGUI text = lockObject.GetComponentInChildren<TextMeshProUGUI>();
                    text.text = LockString();
                    enable = false;
                    break;
                case dmQuestData.Status.New:
                    newImage = Instantiate(NewImagePrefab, rectTransform);
                    break;
                case dmQuestData.Status.Normal:
                    break;
                case dmQuestData.Status.Clear:
                    clearImage = Instantiate(ClearImagePrefab, rectTransform);
                    break;
                case dmQuestData.Status.Complete:
                    complateImage = Instantiate(ComplateImagePrefab, rectTransform);
                    break;
            }

            // The campaign image is shown only for the half-stamina campaign and hidden in every
            // other case.
            switch (spec.campaign)
            {
                case dmQuestData.Campaign.StaminaHalf:
                    CampaignImage.gameObject.SetActive(true);
                    break;
                default:
                    CampaignImage.gameObject.SetActive(false);
                    break;
            }

            GetComponent<Button>().interactable = enable;

            initialized_ = true;
        }

        protected virtual void Execute()
        {
        }

        protected virtual string LockString()
        {
            // Uses the data's own lock text when it has one, and a fixed default label otherwise.
            if (!string.IsNullOrEmpty(spec.lockString))
            {
                return spec.lockString;
            }
            return "非開催";
        }

        protected void UpdateStatus(dmQuestData.Status status)
        {
            // Also asks the tab to refresh its status, then forces this button to rebuild on the
            // next Update.
            spec.UpdateStatus(status);
            tab.MakeStatus();
            initialized_ = false;
        }

        // Userがクリックした時に選択したSpecを伝える
        private void OnClick()
        {
            // Every object tagged story_choice_btn gets this button's NormalButtonSprite, and then
            // this button shows the selected sprite.
            GameObject[] buttons = GameObject.FindGameObjectsWithTag("story_choice_btn");
            foreach (GameObject btn in buttons)
            {
                btn.GetComponent<Image>().sprite = NormalButtonSprite;
            }
            GetComponent<Image>().sprite = SelectButtonSprite;


            // The callback is optional and receives the tab and data given to Setup.
            if (call_ != null)
            {
                call_(tab, spec);
            }
        }
    }
}
