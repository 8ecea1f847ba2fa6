/*
 * Carries the characters from before and after a maten rank-up into the result scene, whose name
 * the sceneName property supplies.
 */
using UnityEngine;

namespace Training
{
    public class dmMatenResultSetting : dmSceneController.ISceneSetting
    {
        public dmCharacter beforeChara;
        public dmCharacter afterChara;

        public dmMatenResultSetting(dmCharacter before, dmCharacter after)
        {
            this.beforeChara = before;
            this.afterChara = after;
        }

        public string sceneName
        {
            get { return "04430_maten_comp"; }
        }
    }
}
