/*
 * Scene setting that opens the limit-break selection scene, optionally carrying the character that
 * dmLimitBreakChara reads in Initialize.
 */
using UnityEngine;
using Api.Training;
namespace Training
{
    public class dmLimitBreakCharaSetting : dmSceneController.ISceneSetting
    {
        public dmCharacter chara = null;

        // 上限解放画面への遷移
        public string sceneName { get { return "04510_rebirth_select"; } }

        public dmLimitBreakCharaSetting()
        {

        }

        public dmLimitBreakCharaSetting(dmCharacter chara)
        {
            this.chara = chara;
        }
    };
}
