/*
 * Carries the summon, button, player expand data and run counts into the summon animation scene,
 * where dmSummonAnimController reads them in Initialize.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Summon
{
    public class dmSummonAnimSetting : dmSceneController.ISceneSetting
    {
        dmSummonData summon_;
        public dmSummonData summon { get { return summon_; } }
        dmSummonData.ButtonData button_;
        public dmSummonData.ButtonData button { get { return button_; } }

        dmPlayerExpandData expand_;
        public dmPlayerExpandData expand { get { return expand_; } }

        Dictionary<string, int> numberOfRun_;
        public Dictionary<string, int> numberOfRun { get { return numberOfRun_; } }

        /// <summary>
        /// Stores the references as given; expand may be null, in which case the controller fetches
        /// it before playback.
        /// </summary>
        public dmSummonAnimSetting(dmSummonData summon, dmSummonData.ButtonData button,
                                    dmPlayerExpandData expand, Dictionary<string, int> numberOfRun)
        {
            summon_ = summon;
            button_ = button;
            expand_ = expand;
            numberOfRun_ = numberOfRun;
        }

        /// <summary>
        /// Name of the scene this setting belongs to.
        /// </summary>
        public string sceneName { get { return "06100_summon_anim"; } }
    }
}
