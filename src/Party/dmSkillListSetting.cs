using UnityEngine;

namespace Party
{
    /// <summary>
    /// Settings passed into the skill list scene. optionDeck and optionIndex are set when a single
    /// deck slot is edited, and previousScene is carried back through the result.
    /// </summary>
    public class dmSkillListSetting : dmSceneController.ISceneSetting
    {
        /// <summary>
        /// セットアップ時の動作
        /// </summary>
        public dmSkillListView.SetupCall setupcall;

        /// <summary>
        /// クリックしたとき一覧を閉じるかどうか
        /// </summary>
        public bool closeOnSelected = true;

        /// <summary>
        /// 変更されたかどうか
        /// </summary>
        public bool changed;

        /// <summary>
        /// シーン名
        /// </summary>
        public string sceneName
        {
            get { return "04140_skilllist"; }
        }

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
    }

} // Party
