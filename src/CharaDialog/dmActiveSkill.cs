/*
 * Shows an active skill's name, ruby, level and explanation. Setup only stores the data and clears
 * the flag, so the next Update fills the texts once, and a later Setup call redraws them.
 */
using TMPro;
using UnityEngine;

namespace CharaDialog
{
    public class dmActiveSkill : MonoBehaviour
    {
        public TextMeshProUGUI NameText;
        public TextMeshProUGUI RubyText;
        public TextMeshProUGUI LevelText;
        public TextMeshProUGUI ExplainText;

        private dmActiveSkillData spec_;
        private bool initialized_ = false;

        public void Setup(dmActiveSkillData spec)
        {
            this.spec_ = spec;
            this.initialized_ = false;
        }

        private void Update()
        {
            // With no spec set, the texts are left untouched every frame.
            if (!this.initialized_ && this.spec_ != null)
            {
                this.Initialize();
            }
        }

        private void Initialize()
        {
            this.NameText.text = spec_.name;
            this.RubyText.text = spec_.ruby;
            this.LevelText.text = spec_.level.ToString();
            this.ExplainText.text = spec_.formattedExplainText;
            this.initialized_ = true;
        }
    }
}
