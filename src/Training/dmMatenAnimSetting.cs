/*
 * Scene setting that opens the maten animation scene with the character to change.
 */
using UnityEngine;
namespace Training
{
    public class dmMatenAnimSetting : dmSceneController.ISceneSetting
    {
        public dmCharacter chara;

        public dmMatenAnimSetting()
        {

        }
        public string sceneName { get { return "04420_maten_anime"; } }
    };
}
