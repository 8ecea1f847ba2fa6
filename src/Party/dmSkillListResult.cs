/*
 * Result that the skill list scene hands back. Its constructor copies changed, optionDeck,
 * optionIndex and previousScene from the skill list setting the scene controller holds. The party
 * setting's LoadDefault reads commit, selectedNo, changed and previousScene from it.
 */
using UnityEngine;

namespace Party
{
    public class dmSkillListResult : dmSceneController.ISceneResult
    {
        /// <summary>
        /// LoadDefault treats a selection as a change only when this is true and selectedNo is not
        /// -1.
        /// </summary>
        public bool commit;
        public bool changed;

        /// <summary>
        /// シーン名
        /// </summary>
        public string sceneName
        {
            get { return "04140_skilllist"; }
        }

        /// <summary>
        /// 選択したスロット
        /// </summary>
        public int selectedNo = -1;

        /// <summary>
        /// 個別指定された場合にそのデッキがコピーで格納される
        /// </summary>
        public dmDeck optionDeck;

        /// <summary>
        /// 個別指定時にスロット番号を格納
        /// </summary>
        public int optionIndex;

        /// <summary>
        /// 戻り先
        /// </summary>
        public dmSceneController.ISceneSetting previousScene;
        
        /// <summary>
        /// If the current setting is not a dmSkillListSetting, changed stays false, optionDeck and
        /// previousScene stay null and optionIndex stays 0.
        /// </summary>
        public dmSkillListResult()
        {
            dmSkillListSetting setting = dmSceneController.Instance.sceneSettting as dmSkillListSetting;
            if (setting != null)
            {
                changed = setting.changed;
                optionDeck = setting.optionDeck;
                optionIndex = setting.optionIndex;
                previousScene = setting.previousScene;
            }
        }
    }

} // Party
