/*
 * Carries the character, a count and the LimitBreak API result into the limit-break result scene,
 * with the values fixed at construction and exposed read-only.
 */
using UnityEngine;

namespace Training
{
    public class dmLimitBreakResultSetting : dmSceneController.ISceneSetting
    {
        private dmCharacter chara_;
        private int number_;
        private Api.Training.LimitBreak api_;

        /// <summary>
        /// dmLimitBreakResult reads chara and api from here and falls back to the title scene
        /// without this setting.
        /// </summary>
        public dmLimitBreakResultSetting(dmCharacter chara, int number, Api.Training.LimitBreak api)
        {
            this.chara_ = chara;
            this.number_ = number;
            this.api_ = api;
        }

        // 上限解放からリザルトシーンへの遷移
        public string sceneName { get { return "04540_rebirth_choice_comp"; } }

        public dmCharacter chara { get { return this.chara_; } }
        public int number { get { return this.number_; } }
        public Api.Training.LimitBreak api { get { return this.api_; } }
    };
}
